/*
 * Holds a mutable pair of strings, set through the constructor or setters and read through
 * getters. Nothing checks for null, so either value may be null.
 */
namespace Support
{
    internal class StringPair
    {
        private string _first;

        private string _second;

        internal string GetFirst()
        {
            return this._first;
        }

        internal void SetFirst(string s)
        {
            this._first = s;
        }

        internal string GetSecond()
        {
            return this._second;
        }

        internal void SetSecond(string s)
        {
            this._second = s;
        }

        internal StringPair(string s, string t)
        {
            this.SetFirst(s);
            this.SetSecond(t);
        }
    }
}
