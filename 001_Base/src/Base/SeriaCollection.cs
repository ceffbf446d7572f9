/*
 * The static sSeria registry interns series name strings as shared integer numbers, and
 * SeriaCollection stores a backslash-separated list of names as those numbers. Both registry
 * dictionaries are changed together under one lock, so each name and its number map to each other.
 * A collection is built from the name text, parseNumber then formats a colon-separated number text
 * into numbers, and first, Line and GetSeriaList turn the stored numbers back into names through
 * the registry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Base {
    public static class sSeria {
        private static Dictionary<string, int> dictS = new Dictionary<string, int>();
        private static Dictionary<int, string> dictI = new Dictionary<int, string>();
        private static object locker = new object();

        public static int getNumber(string seria) {
            lock (locker) {
                int number;
                if (!dictS.TryGetValue(seria, out number)) {
                    // Numbers start at 1 and grow by one for each new name, and after Clear the
                    // count is zero again, so numbering restarts at 1.
                    number = dictS.Count + 1;
                    dictS.Add(seria, number);
                    dictI.Add(number, seria);
                }
                return number;
            }
        }
        public static string getSeria(int num) {
            string s;
            // Reads take the same lock as getNumber and Clear.
            lock (locker) {
                if (dictI.TryGetValue(num, out s))
                    return s;
            }
            // A number that was never registered gives null.
            return null;
        }
        public static void Clear() {
            lock (locker) {
                dictS?.Clear();
                dictI?.Clear();
            }
        }
    }

    public class SeriaCollection {
        public int[] names;
        public int digit = -1;
        private string nums;

        //-------------------------------------------------
        public SeriaCollection(string data) {
            // data must not be null, and "A\B\" yields two names because empty pieces are dropped,
            // while text without a backslash is kept whole as one name.
            if( data.Contains( "\\" ) ) {
                var strs = data.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                names = new int[strs.Count()];
                for (int i = 0; i < strs.Count(); i++) {
                    names[i] = sSeria.getNumber(strs[i]);
                }
            } else {
                names = new int[1];
                names[0] = sSeria.getNumber(data);
            }
        }

        //-------------------------------------------------
        public void parseNumber(string str) {
            // "0" and "0:" mean no number, so numbers keeps its value and digit keeps -1.
            if (str == null || str == "0" || str == "0:")
                return;
            if (names.Count() == 1) {
                numbers = str.Trim(new char[] { ':', ' ' });
                // On a parse failure TryParse sets digit to 0, while "12:" trims to "12" and gives
                // digit 12; digit is set only when there is a single name.
                Int32.TryParse(numbers, out digit);
            } else {
                var strs = str.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                StringBuilder sb = new StringBuilder();
                int max = strs.Count();
                int count = 0;
                for (int i = 0; i < max; i++) {
                    var s = strs[i];
                    // Each zero slot becomes a blank, so "3:0:5" builds "3 /   / 5" with count 2;
                    // if every slot is zero, numbers is left unchanged.
                    if (s == "0") {
                        s = " ";
                    } else {
                        count++;
                    }
                    sb.Append(s);
                    if (i < max - 1) {
                        sb.Append(" / ");
                    }
                }
                if (count == 0)
                    return;
                var v = sb.ToString();
                v = v.Trim();
                numbers = v;
            }
        }

        public string first => sSeria.getSeria(names[0]);
        public string Line => strings(" / ");
        public List<string> GetSeriaList() {
            List<string> l = new List<string>();
            foreach( var s in names) {
                l.Add(sSeria.getSeria(s));
            }
            return l;
        }
        public string numbers {
            get {
                return nums;
            }
            set {
                nums = value;
            }
        }

        //--------------------------------------------------
        private string strings(string a) {
            // A single name skips the builder and returns first directly, while two names join as
            // "A / B".
            if (names.Count() == 1)
                return first;
            StringBuilder sb = new StringBuilder(200);
            int max = names.Count();
            int count = 0;
            foreach (var name in names) {
                sb.Append(sSeria.getSeria(name));
                if (count++ < max-1) {
                    sb.Append(a);
                }
            }
            return sb.ToString();
        }
    }
}
