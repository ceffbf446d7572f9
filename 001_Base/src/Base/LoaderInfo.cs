/*
 * Holds two settable values, a directory string and a RecordBase, through plain get/set properties
 * with no checks.
 */
namespace Base
{
    public class LoaderInfo
    {
        private string _inidir;

        private RecordBase _firstSelected;

        public string inidir
        {
            get { return _inidir; }
            set { _inidir = value; }
        }

        public RecordBase firstSelected
        {
            get { return _firstSelected; }
            set { _firstSelected = value; }
        }
    }
}
