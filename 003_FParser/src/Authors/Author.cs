/*
 * Holds one author row built from positional string values and exposes its id and three name parts
 * as read-only properties with display attributes. It also offers two ways to join the name parts.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Windows;
using Converters;
using FParser.Model;
using Resources;

namespace Authors
{
    //Авторы
    internal class Author
    {
        /// <summary>
        /// Needs at least four values: index 0 is the id, and indexes 1 to 3 are the first, middle
        /// and last name. Each name has every occurrence of a resolved string removed, and a null
        /// entry stays null.
        /// </summary>
        public Author(List<string> values)
        {
            authorId = DateConverter.ParseInt(values[0]);
            firstName = values[1]?.Replace(StringResolver.Get(7862), "");
            middleName = values[2]?.Replace(StringResolver.Get(7862), "");
            lastName = values[3]?.Replace(StringResolver.Get(7862), "");
        }

        private readonly int authorId;
        [DisplayStyle(Align = HorizontalAlignment.Right)]
        public int AvtorId => authorId;

        private readonly string? firstName;
        [DisplayStyle(Width = 150)]
        public string? FirstName => firstName;

        private readonly string? middleName;
        [DisplayStyle(Width = 150)]
        public string? MiddleName => middleName;

        private readonly string? lastName;
        [DisplayStyle(Width = 150)]
        public string? LastName => lastName;

        /// <summary>
        /// Joins last, first and middle name with a resolved separator. It then replaces another
        /// resolved string with that separator and trims both ends. A null part adds nothing to the
        /// result.
        /// </summary>
        internal string GetFullName() { return (LastName + StringResolver.Get(6980) + FirstName + StringResolver.Get(6980) + MiddleName).Replace(StringResolver.Get(7868), StringResolver.Get(6980)).Trim(); }
        /// <summary>
        /// Joins the same three parts with the string the constructor removed, without trimming.
        /// </summary>
        internal string GetRawName() { return LastName + StringResolver.Get(7862) + FirstName + StringResolver.Get(7862) + MiddleName; }
    }
}
