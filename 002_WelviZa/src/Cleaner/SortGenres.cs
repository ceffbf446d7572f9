/*
 * Ranks the genre whose code equals sGenres.favoriteGenre before all others and treats every other
 * pair as equal, so a stable sort keeps their order.
 */
using System.Collections.Generic;

namespace WelviZa.Cleaner
{
    /// <summary>
    /// Сортировка - любимый жанр в начале
    /// </summary>
    public class SortGenres : IComparer<Genre>
    {
        public int Compare(Genre x, Genre y)
        {
            if (x.code == y.code)
                return 0;

            if (x.code == sGenres.favoriteGenre)
                return -1;

            if (y.code == sGenres.favoriteGenre)
                return 1;

            return 0;
        }
    }
}
