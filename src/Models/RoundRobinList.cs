/*
 * Walks a list in a circle, wrapping from the last item back to the first, and reports every item
 * passed on the way from the current position to a target item.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalendarioReservas.Models
{
    /// <summary>
    /// Permite percorrer a lista de turmas em um round robin. Útil para refatorar o processo que monta o calendário de aula,
    /// que percorre uma lista ordenada de objetos cronologicamente em um loop infinito.
    /// </summary>
    public class RoundRobinList<T> where T : class
    {
        IList<T> _list;
        /// <summary>
        /// -1 means positioned before the first item; the constructor and Reset set it.
        /// </summary>
        int _currentIndex;

        public T Current
        {
            get
            {
                if (_currentIndex == -1)
                {
                    return default(T);
                }

                return this._list[_currentIndex];
            }
        }

        public bool MoveNext()
        {
            // Returns true only on the step that wraps back to index 0, so a caller can count full
            // laps.
            if ((++this._currentIndex) == this._list.Count)
            {
                this._currentIndex = 0;
                return true;
            }
            else
                return false;
        }

        public IList<T> MoveTo(T obj)
        {
            if (this._list.Contains(obj))
            {
                var posicaoAtual = this._currentIndex;
                var posicaoObj = this._list.IndexOf(obj);
                // Example with 5 items: from index 3 to index 1, the distance is -2 + 5 = 3, so
                // items 3, 4, 0 and 1 are returned; a target equal to the current item returns
                // only Current. From the reset position, the first element returned is null.
                var distancia = posicaoObj - posicaoAtual;
                if (distancia < 0)
                    distancia += this._list.Count;

                var objetos = new List<T>();
                objetos.Add(this.Current);

                for (int i = 0; i < distancia; i++)
                {
                    this.MoveNext();
                    objetos.Add(this.Current);
                }

                return objetos;
            }
            else
                throw new System.Collections.Generic.KeyNotFoundException();
        }

        public IList<T> ItemsBetween(T obj1, T obj2)
        {
            // The first call only positions on obj1; the result runs from obj1 through obj2
            // inclusive, wrapping past the end if needed.
            this.MoveTo(obj1);
            return this.MoveTo(obj2);
        }

        public void Reset()
        {
            this._currentIndex = -1;
        }

        public RoundRobinList(IList<T> list)
        {
            this._list = list;
            this.Reset();
        }

    }
}
