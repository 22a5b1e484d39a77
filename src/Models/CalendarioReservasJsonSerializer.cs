/*
 * Serializes any object to JSON with DataContractJsonSerializer and wraps the text in an MVC
 * ContentResult typed application/json, so controller actions can return the data-contract models
 * directly.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Web.Mvc;

namespace CalendarioReservas.Models
{
    public class CalendarioReservasJsonSerializer<T>
    {
        public static ContentResult Serializa(T obj)
        {
            var serializer = new DataContractJsonSerializer(typeof(T));
            using (Stream stream = new MemoryStream())
            {
                serializer.WriteObject(stream, obj);
                stream.Flush();
                // Rewind so ReadToEnd starts at the first written byte; left at the end, it would
                // return an empty string.
                stream.Position = 0;

                var sr = new StreamReader(stream);

                return new ContentResult
                {
                    Content = sr.ReadToEnd(),
                    ContentType = "application/json"
                };
            }
        }
    }
}
