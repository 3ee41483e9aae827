/*
 * Reads columns from the current row of a SongsDB SQL iterator by name or by index, as text,
 * integer or raw value; it never advances the iterator itself.
 */
using SongsDB;

namespace MediaMonkey_Remote_Library.Helpers
{
    public class SdbDbWrapper
    {
        private readonly SDBDBIterator _iter;

        public SdbDbWrapper(SDBDBIterator iter)
        {
            _iter = iter;
        }

        public string GetString(string key)
        {
            return _iter.get_StringByName(key);
        }

        public string GetString(int index)
        {
            return _iter[index];
        }

        /// <summary>
        /// Falls back to def when the text doesn't parse as an integer: "12" gives 12, while an
        /// empty field gives def, which is 0 unless given.
        /// </summary>
        public int GetInt(string key, int def = 0)
        {
            var val = 0;
            if (int.TryParse(GetString(key), out val))
            {
                return val;
            }

            return def;
        }

        public int GetInt(int index, int def = 0)
        {
            var val = 0;
            if (int.TryParse(GetString(index), out val))
            {
                return val;
            }

            return def;
        }

        public object GetValue(string key)
        {
            return _iter.get_ValueByName(key);
        }

        public object GetValue(int index)
        {
            return _iter.get_ValueByIndex(index);
        }
    }
}
