/*
 * Pairs one value of T with the text a user types for it and a description, so the value can be
 * offered as a symbol of a command-line switch; nothing changes after construction.
 */
namespace Common.CommandLine
{
    public class EnumSymbol<T> : IEnumSymbol<T>, IEnumSymbol
    {
        private string mSymbol;
        private string mDescription;
        private T mValue;

        public EnumSymbol(string pSymbol, T pValue, string pDescription)
        {
            mSymbol = pSymbol;
            mValue = pValue;
            mDescription = pDescription;
        }

        /// <summary>
        /// When no symbol is given, the value's own ToString text becomes the symbol, so an enum
        /// member Debug gets the symbol Debug.
        /// </summary>
        public EnumSymbol(T pValue, string pDescription)
            : this(pValue.ToString(), pValue, pDescription)
        {
        }
        public EnumSymbol(T pValue)
            : this(pValue, string.Empty)
        {

        }

        public string Symbol
        {
            get { return mSymbol; }
        }

        public string Description
        {
            get { return mDescription; }
        }

        public T Value
        {
            get { return mValue; }
        }

        /// <summary>
        /// Boxed view of Value for callers that hold only the non-generic IEnumSymbol.
        /// </summary>
        public object ValueObj
        {
            get { return this.Value; }
        }

        public override string ToString()
        {
            return this.Symbol + " - " + this.Description;
        }
    }
}
