/*
 * Helpers for ADO.NET access to the SQL Server database named by the ERP connection string.
 * RetornaDbCommand builds a command on a new SqlConnection. The overload that takes a query also
 * sets the command text and opens the connection. Parameters are attached through CriaParametro or
 * AdicionaParametro, and the As* extensions read typed column values from the reader the command
 * produces. Nothing here closes the connection, so closing or disposing it is the caller's job.
 */
using System;
using System.Data.SqlClient;
using System.Data.Common;
using System.Configuration;
using System.Data;

namespace CalendarioReservas.Models
{
    public static class BDUtils
    {
        /// <summary>
        /// Looks up the ERP entry in the connectionStrings configuration section; a missing entry
        /// raises ConfigurationErrorsException instead of returning null.
        /// </summary>
        public static string RetornaConnectionStringBanco()
        {
            var bd = ConfigurationManager.ConnectionStrings["ERP"];
            if (bd != null)
                return bd.ConnectionString;

            throw new ConfigurationErrorsException("Não foi encontrada a connectionstring com nome ERP no arquivo de configuração.");
        }

        /// <summary>
        /// Builds the parameter through the command's own CreateParameter, so it matches the
        /// command's provider, but does not add it to the command; AdicionaParametro does both.
        /// </summary>
        public static DbParameter CriaParametro(this DbCommand com, string ParameterName, DbType Tipo, object Valor)
        {
            var param = com.CreateParameter();
            param.ParameterName = ParameterName;
            param.DbType = Tipo;
            param.Value = Valor;
            return param;
        }

        public static void AdicionaParametro(this DbCommand com, string ParameterName, DbType Tipo, object Valor)
        {
            var param = CriaParametro(com, ParameterName, Tipo, Valor);
            com.Parameters.Add(param);
        }

        /// <summary>
        /// The connection is created closed and can be reached only through the returned command's
        /// Connection property.
        /// </summary>
        public static DbCommand RetornaDbCommand()
        {
            var conn = new SqlConnection(RetornaConnectionStringBanco());
            return conn.CreateCommand();
        }

        public static DbCommand RetornaDbCommand(string consulta)
        {
            DbCommand com = RetornaDbCommand();
            com.CommandText = consulta;
            // Opens the connection so the caller can execute at once; a bad connection string or
            // an unreachable server throws here.
            com.Connection.Open();
            return com;
        }

        /// <summary>
        /// The non-nullable readers use direct unboxing casts, which need the exact CLR type: a SQL
        /// int column read with AsInt16, or a DBNull value, throws InvalidCastException.
        /// </summary>
        public static decimal AsDecimal(this IDataReader dr, string coluna)
        {
            return (decimal)dr[coluna];
        }

        /// <summary>
        /// The nullable variants map DBNull to null and otherwise apply the same exact-type cast.
        /// </summary>
        public static decimal? AsNullableDecimal(this IDataReader dr, string coluna)
        {
            return dr[coluna] == DBNull.Value ? (decimal?)null : (decimal)dr[coluna];
        }

        public static short AsInt16(this IDataReader dr, string coluna)
        {
            return (short)dr[coluna];
        }

        public static short? AsNullableInt16(this IDataReader dr, string coluna)
        {
            return dr[coluna] == DBNull.Value ? (short?)null : (short)dr[coluna];
        }

        public static int AsInt(this IDataReader dr, string coluna)
        {
            return (int)dr[coluna];
        }

        public static int? AsNullableInt(this IDataReader dr, string coluna)
        {
            return dr[coluna] == DBNull.Value ? (int?)null : (int)dr[coluna];
        }

        /// <summary>
        /// Unlike the other non-nullable readers, AsString returns null for DBNull instead of
        /// throwing.
        /// </summary>
        public static string AsString(this IDataReader dr, string coluna)
        {
            return dr[coluna] == DBNull.Value ? null : (string)dr[coluna];
        }

        public static bool AsBoolean(this IDataReader dr, string coluna)
        {
            return (bool)dr[coluna];
        }

        public static bool? AsNullableBoolean(this IDataReader dr, string coluna)
        {
            return dr[coluna] == DBNull.Value ? (bool?)null : (bool)dr[coluna];
        }

        /// <summary>
        /// Compares the column text to valorverdadeiro with case-sensitive equality: with
        /// valorverdadeiro "S", a value of "S" gives true, "s" or "N" gives false, and null or
        /// empty gives null.
        /// </summary>
        public static bool? AsNullableBoolean(this IDataReader dr, string coluna, string valorverdadeiro)
        {
            var valor = dr.AsString(coluna);
            return string.IsNullOrEmpty(valor) ? (bool?)null : valor == valorverdadeiro;
        }

        public static DateTime AsDateTime(this IDataReader dr, string coluna)
        {
            return (DateTime)dr[coluna];
        }

        public static DateTime? AsNullableDateTime(this IDataReader dr, string coluna)
        {
            return dr[coluna] == DBNull.Value ? (DateTime?)null : (DateTime)dr[coluna];
        }
    }
}
