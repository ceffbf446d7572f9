/*
 * Builds the views for choosing books to delete from the books in a Sync, and keeps the
 * selected-book totals current. prepare runs prepare_t on a worker task, which groups every book
 * that has a file into a copies view, one view per language and one per genre, orders them into
 * Items, and adds an overall-totals line and a selected-totals line to infoList. It then creates a
 * Saver over Items, marks excluded books and calls reCalc. reCalc asks the Saver which books fit
 * and refreshes the selected totals. click, excludeClick and SaveChanges pass user actions
 * straight to that Saver.
 */
using Base;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Windows;
using System.Globalization;
namespace WelviZa.Cleaner
{
    public class PreDelete:INotifyPropertyChanged
    {
        /// <summary>
        /// Source of the books; prepare_t and reCalc both walk its Items.
        /// </summary>
        Sync sync { get; set; }
        /// <summary>
        /// Language views keyed by language code; they are only needed while prepare_t builds them
        /// and are cleared afterwards.
        /// </summary>
        Dictionary<string, ViewItem> langs { get; set; } = new Dictionary<string, ViewItem>();
        /// <summary>
        /// Genre views keyed by genre code; prepare_t removes each one as it is placed under a
        /// section, so whatever is left belongs to no section.
        /// </summary>
        Dictionary<string, ViewItem> geners { get; set; } = new Dictionary<string, ViewItem>();
        public Action<ProgressMsg> addMsg;
        /// <summary>
        /// Collects books flagged as copies; it is the first entry of Items.
        /// </summary>
        public ViewItem copiesView { get;  set; }
        /// <summary>
        /// Not added to Items; reCalc writes the excluded-book count to it, and updateCaption
        /// notifies its item changes.
        /// </summary>
        public ViewItem excludeView { get;  set; }

        public List<ViewItem> genresList = new List<ViewItem>();
        public List<ViewItem> langsList = new List<ViewItem>();
        public List<ViewItem> Items { get;  set; } = new List<ViewItem>();
        public Saver saver { get; set; }
        public List<InfoItem> infoList { get; set; } = new List<InfoItem>();

        /// <summary>
        /// The "selected" totals line that reCalc overwrites; it is null until prepare_t has run.
        /// </summary>
        InfoItem infoStartItem { get; set; }

        public PreDelete(Sync s)
        {
            sync = s;
        }

        #region подготовка коллекций
        public Task<bool> prepare()
        {
            // Runs prepare_t on a thread-pool task, so the caller awaits the result instead of
            // blocking.
            return Task<bool>.Factory.StartNew(prepare_t);
        }


        bool prepare_t()
        {
            // The genre tables must be loaded before sGenres.GetGenre and sGenres.titleList are
            // used below.
            sGenres.init();
            copiesView = new ViewItem() { Caption = "дублированные книги", myDesc = RecordProperty.del, original = "x" };
            excludeView = new ViewItem() { Caption = "исключенные книги", myDesc = RecordProperty.insno };
            long size = 0;
            long zsize = 0;
            int count = 0;
            // Books whose HasBook is false are skipped entirely, so they appear in no view and no
            // total.
            foreach (var b in sync.Items)
            {
                if (b.HasBook)
                {
                    count++;
                    size += b.FullSize;
                    zsize += b.ZipSize;
                    // кадидаты в инвалиды
                    if (b.iscopy)
                    {
                        copiesView.Items.Add(b);
                    }

                    // языки создаем
                    ViewItem view_lang;
                    if (!langs.TryGetValue(b.lang, out view_lang))
                    {
                        // An unknown or malformed language code makes GetCultureInfo throw; the
                        // exception is swallowed and the raw code becomes the caption.
                        CultureInfo cul = null;

                        try
                        {
                            cul = CultureInfo.GetCultureInfo(b.lang);
                        }
                        catch
                        {

                        }

                        view_lang = new ViewItem { Caption = ((cul == null) ? b.lang : cul.DisplayName), original = b.lang, myDesc = RecordProperty.lang };
                        langs.Add(b.lang, view_lang);                        
                    }
                    view_lang.Items.Add(b);
                    // жанры
                    if (b.genres.Count() > 0) {
                        foreach (var bg in b.genres)
                        {

                            ViewItem view_genre;
                            // A genre view is created the first time its code is met, and every
                            // later book with that code joins the same view.
                            if (!geners.TryGetValue(bg, out view_genre))
                            {
                                var genr = sGenres.GetGenre(bg);

                                view_genre = new ViewItem { Caption = genr.NameRu, original = bg, ID = sGenres.getIDgenre(bg), myDesc = RecordProperty.genre };
                                geners.Add(bg, view_genre);
                                }
                            view_genre.Items.Add(b);
                        }
                    }                    
                }
            }

            // собираем жанры
            foreach (var groups in sGenres.titleList)
            {
                // Each section starts with a header item; the section is kept only if at least one
                // of its genres was found (Count > 1), so empty sections never reach the list.
                var title = new List<ViewItem>();
                title.Add(new ViewItem { Caption = groups.NameRu, IsGroup = true });
                foreach(var gin in groups.genresList)
                {
                    ViewItem res;
                    if (geners.TryGetValue(gin.code,out res))
                    {
                        title.Add(res);
                        geners.Remove(gin.code);
                    }
                }

                if (title.Count > 1) genresList.AddRange(title);

            }

            // остаток, который в разделах не встретился
            if (geners.Count > 0)
            {
                // Genres not listed in any section go after a single extra header, in dictionary
                // order.
                genresList.Add(new ViewItem() { Caption = "жанры вне разделов", IsGroup = true });
                foreach (var gs in geners.Values)
                {
                    genresList.Add(gs);
                }
            }
            geners.Clear();
            
            // закончили - теперь надо добавить в итем
            langsList = langs.Values.ToList();
            // Sorts languages by descending book count: with 30 and 12 books the lambda gives 12 -
            // 30 = -18, so the 30-book language comes first.
            langsList.Sort((item1, item2) => { return item2.Items.Count - item1.Items.Count; });
            langs.Clear();
            // Items order is copies, then languages, then genres with their headers; the Saver is
            // initialised on this list.
            Items.Add(copiesView);
            Items.AddRange(langsList);
            Items.AddRange(genresList);
            // финальные элементы информации
            var iItem = new InfoItem { Header = "Книг всего", books = count, ZipSize = zsize, FullSize = size };
            infoStartItem = new InfoItem { Header = "Книг выбрано", IsBold = true };
            infoList.Add(iItem);
            infoList.Add(infoStartItem);
            // создадим сейвер
            saver = new Saver(AppConfigStore.AppSettings.GetSettingsDirectory());
            saver.initViews(Items);
            saver.MarkExcluded(sync.Items);
            // Has to run after infoStartItem and saver exist, because reCalc writes to one and
            // queries the other.
            reCalc();
            
            

            return true;
        }
        #endregion
        #region Досчет профиля 
        /// <summary>
        /// Walks every book that has a file and sets IsSelected from saver.fititem, then writes the
        /// selected totals into infoStartItem and the excluded count into excludeView.
        /// </summary>
        public void reCalc()
        {
            Stopwatch t = Stopwatch.StartNew();
            int bks = 0;
            long size = 0;
            long zsize = 0;
            int excl = 0;
            foreach (var b in sync.Items)
            {
                if (b.HasBook)
                {
                    // Counts every excluded book with a file, whether it is selected or not.
                    if (b.IsExclude) excl++;
                    if (saver.fititem(b))
                    {
                        b.IsSelected = true;
                        // Excluded books are still marked selected but are left out of the
                        // selected count and sizes.
                        if (!b.IsExclude)
                        {
                            bks++;
                            zsize += b.ZipSize;
                            size += b.FullSize;
                        }
                    }
                    else { b.IsSelected = false; }
                }

            }
            t.Stop();
            infoStartItem.books = bks;
            infoStartItem.ZipSize = zsize;
            infoStartItem.FullSize = size;

            excludeView.Exclude = excl;

            // Captions are refreshed on a separate task, so this method returns before the views
            // are updated.
            Task.Factory.StartNew(updateCaption);
        }
        #endregion
        #region reaction
        public void click(ViewItem view)
        {
            saver.click(view);
            
        }

        public void excludeClick(InpItem inp)
        {
            saver.ClickExclude(inp);
        }

        #endregion
        #region сохранение
        internal void SaveChanges()
        {
            saver.save();
        }
        #endregion
        void updateCaption()
        {
            foreach (var it in Items)
            {
                it.updateDelete();
            }

            excludeView.NotifyItemsChanged();
        }
        #region уведомления
        public event PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChanged(string a)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(a));
        }
        #endregion

    }
}
