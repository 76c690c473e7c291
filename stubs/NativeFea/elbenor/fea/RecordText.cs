// Stand-in helper for fixed text fields of the native CDB records: not the maker's code.
namespace elbenor.fea
{
    public static class RecordText
    {
        /// <summary>Copies text into a fixed field, cut to size-1 characters and 0-terminated.</summary>
        public static unsafe void Put(char* field, int size, string text)
        {
            text = text ?? string.Empty;
            int n = System.Math.Min(text.Length, size - 1);
            for (int i = 0; i < size; i++) field[i] = i < n ? text[i] : '\0';
        }
    }
}
