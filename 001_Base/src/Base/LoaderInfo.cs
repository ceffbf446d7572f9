namespace Base
{
    public class LoaderInfo
    {
        private string wXfFJ1vyav;

        private RecordBase XkkFChU2gA;

        /// <summary>
        /// Plain holders, no checks; either may be null until assigned.
        /// </summary>
        public string inidir
        {
            get { return wXfFJ1vyav; }
            set { wXfFJ1vyav = value; }
        }

        public RecordBase firstSelected
        {
            get { return XkkFChU2gA; }
            set { XkkFChU2gA = value; }
        }
    }
}
