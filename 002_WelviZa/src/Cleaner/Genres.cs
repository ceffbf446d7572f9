/*
 * Genre holds one row of a genre table (id, code, Russian and English names, parent id) and raises
 * change notifications for its three flags. Parse turns a quoted text line into a Genre, or into a
 * TitleGenre when the parent id is "0". GenresCollection resolves codes through sGenres.GetGenre
 * into a duplicate-free array. It renders them as comma-separated Russian names, putting the
 * favourite genre first when one is set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System;

namespace WelviZa.Cleaner
{
    /// <summary>
    /// Данные жанра книги
    /// </summary>
    public class Genre : INotifyPropertyChanged
    {
        public int GenreId { get; set; }
        public string code { get; set; }
        public string NameRu { get; set; }
        public string NameEn { get; set; }
        public int ParentId { get; set; }
        public genreStatus status { get; set; }
        public TitleGenre title { get; set; }
        /// <summary>
        /// Expects at least five fields in this order. A non-numeric id or parent id throws
        /// FormatException.
        /// </summary>
        public Genre(string[] ms)
        {
            GenreId = int.Parse(ms[0]);
            code = ms[1];
            NameRu = ms[2];
            NameEn = ms[3];
            ParentId = int.Parse(ms[4]);
        }

        public Genre()
        {
        }

        /// <summary>
        /// Создатель класса с парсингом из строки
        /// </summary>
        public static Genre Parse(string line)
        {
            try
            {
                // Splits on single quotes and keeps only non-empty pieces. For example, "'12',
                // 'sf', 'Фантастика', 'Science fiction', '3'," yields [12, sf, Фантастика, Science
                // fiction, 3].
                var str = line.Split('\'').Select(it => it.Trim().Trim(',', '\'').Trim()).Where(it => it.Length > 0).ToArray();
                if (str[0] == "gid") return null;
                if (str[4] == "0")
                    return new TitleGenre(str);
                else
                    return new Genre(str);
            }
            catch
            {
                // A line with fewer than five fields or a non-numeric id ends here. It returns
                // null, the same result as the "gid" header row.
                return null;
            }
        }

        #region Работа с событиями
        public virtual event PropertyChangedEventHandler PropertyChanged;
        public virtual void SetProperty(string prop)
        {
            PropertyChanged?.Invoke(this,
                new PropertyChangedEventArgs(prop));
        }
        #endregion

        /// <summary>
        /// Each set raises PropertyChanged, even when the value is unchanged. The same applies to
        /// IsOriginal and IsLast.
        /// </summary>
        public bool IsChecked
        {
            set
            {
                isChecked = value;
                SetProperty(nameof(IsChecked));
            }
            get
            {
                return isChecked;
            }
        }

        public bool IsOriginal
        {
            set
            {
                isOriginal = value;
                SetProperty(nameof(IsOriginal));
            }
            get
            {
                return isOriginal;
            }
        }

        public bool IsLast
        {
            set
            {
                isLast = value;
                SetProperty(nameof(IsLast));
            }
            get
            {
                return isLast;
            }
        }

        private bool isChecked = false;
        private bool isOriginal = false;
        private bool isLast = false;
    }

    public class TitleGenre : Genre
    {
        /// <summary>
        /// Starts empty for every title genre.
        /// </summary>
        public List<Genre> genresList { set; get; } = new List<Genre>();

        public TitleGenre(string[] ms) : base(ms)
        {
        }
    }

    /// <summary>
    /// Набор списков жанров
    /// </summary>
    public class GenresCollection
    {

        public static string GetMerged(IEnumerable<string> genres)
        {
            return new GenresCollection(genres).ToString();
        }
        
        public GenresCollection(string data)
        {
            // For example, "sf;prose, det" gives ["sf", "prose", " det"]. The leading space is
            // trimmed later in Create.
            var ms = data.Split(new[] { ':', ';', '/', '\\', ',' }, StringSplitOptions.RemoveEmptyEntries);
            Create(ms);
        }

        public GenresCollection(IEnumerable<string> ms)
        {
            Create(ms);
        }

        private void Create(IEnumerable<string> ms)
        {
            var list = new List<Genre>();
            foreach (var code in ms)
            {
                var genre = sGenres.GetGenre(code.Trim());

                // Genre does not override Equals, so this is a reference check. A repeated code is
                // dropped only when GetGenre returns the same instance for it.
                if (!list.Contains(genre))
                    list.Add(genre);
            }
            array = list.ToArray();
        }

        public Genre[] array;

        /// <summary>
        /// Конвертация списка в строку
        /// </summary>
        public override string ToString()
        {
            IEnumerable<Genre> ms;
            // OrderBy is stable, so with a favourite set only that genre moves to the front and
            // the rest keep their input order.
            if (sGenres.favoriteGenre != null )
                ms = array.OrderBy(g => g, new SortGenres());
            else
                ms = array;

            var str = new StringBuilder();
            foreach (var it in ms)
            {
                str.Append(it.NameRu);
                // Compares each item with the last by reference, so no separator follows the final
                // name. For example, the result is "Фантастика, Детектив".
                if (ms.Last() != it) str.Append(", ");
            }

            return str.ToString();
        }

        /// <summary>
        /// Every code is followed by ';', including the last, as in "sf;prose;". An empty array
        /// gives "".
        /// </summary>
        public string getInp()
        {
            string str = "";
            foreach (var it in array)
            {
                str += it.code + ";";
            }
            return str;
        }

        /// <summary>
        /// Yields codes in stored order, without the favourite-first sorting used by ToString.
        /// </summary>
        public IEnumerable<string> CodeList { get { return array.Select(g => g.code); } }
    }

}
