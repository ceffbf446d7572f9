/*
 * Shows a preview of one PreviewBase item: its images in a list, its annotation text either as
 * HTML in a hosted WinForms WebBrowser or as plain text, and an error panel when loading failed.
 * Setting Preview disposes the previous item, rebinds Anno to the new one and calls _initPreview,
 * which picks the error, HTML or text path. The HTML page is restyled after each load from the
 * control's FontSize, FontFamily, Background and Foreground. The grid layout is chosen from
 * orientation when the control loads, and the panel ratios are read from and saved back to a
 * ConfigFile under configPrefix. Everything that loads previews or touches the config is skipped
 * in design mode.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Win32;

namespace Base
{
    public partial class PreviewControl : UserControl
    {
        /// <summary>
        /// Called from _initPreview only when the HTML browser is first created, with fixed
        /// arguments; its return value is not checked.
        /// </summary>
        [DllImport(@"urlmon.dll")]
        [return: MarshalAs(UnmanagedType.Error)]
        private static extern int CoInternetSetFeatureEnabled(int FeatureEntry, [MarshalAs(UnmanagedType.U4)] int dwFlags, bool fEnable);
        
        /// <summary>
        /// Changing Preview runs the static PreviewChanged callback, which forwards the old value
        /// so the instance method can dispose it.
        /// </summary>
        public static readonly DependencyProperty PreviewProperty =
            DependencyProperty.Register("Preview", typeof(PreviewBase), typeof(PreviewControl), new PropertyMetadata(null, PreviewChanged));

        /// <summary>
        /// Anno is bound to the current Preview's Anno, so any change in the item's annotation
        /// reaches Anno_CB and forces a reload.
        /// </summary>
        public static readonly DependencyProperty AnnoProperty =
            DependencyProperty.Register("Anno", typeof(string), typeof(PreviewControl), new PropertyMetadata(null, Anno_CB));

        /// <summary>
        /// These three properties have no change callbacks; extDataGrid is read once at load to
        /// decide whether infoPanel is shown, and DebugText only receives trace text from the
        /// font-size logic.
        /// </summary>
        public static readonly DependencyProperty externalAnnoProperty = DependencyProperty.Register("externalAnno", typeof (FrameworkElement), typeof (PreviewControl), new PropertyMetadata(null, null));
        public static readonly DependencyProperty extDataGridProperty = DependencyProperty.Register("extDataGrid", typeof (DataGrid), typeof (PreviewControl), new PropertyMetadata(null, null));
        public static readonly DependencyProperty DebugTextProperty = DependencyProperty.Register("DebugText", typeof (string), typeof (PreviewControl), new PropertyMetadata(null, null));

        public string configFile { get; set; }
        public string configPrefix { get; set; }
        public bool CanDragImage{get; set; }
        /// <summary>
        /// Created in PreviewControl_Loaded, so it stays null until the control loads;
        /// anno_SizeChanged checks for that.
        /// </summary>
        private ConfigFile cfg{get; set; }

        /// <summary>
        /// FontSize captured in the constructor; later font sizes are scaled against this value,
        /// not against 100%.
        /// </summary>
        private double zoomValue{get; set; }
        public Orientation orientation{get; set; }
        private System.Windows.Forms.WebBrowser axWebBrowser {get; set; }
        private FrameworkElement infoPanel{get; set; }

        /// <summary>
        /// Applies WPF font and colour changes to the HTML document, since the hosted WebBrowser
        /// does not inherit them; axWebBrowser_DocumentCompleted calls this directly after each
        /// load.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
            base.OnPropertyChanged(e);
            if (e.Property == FontSizeProperty || e.Property == FontFamilyProperty) {
                if(axWebBrowser!=null){
                    System.Windows.Forms.HtmlDocument doc = axWebBrowser.Document;

                    if (doc ==null || doc.Body == null)
                        return;

                    // The body style is cleared first so font-family and font-size are appended
                    // fresh each time instead of piling up.
                    doc.Body.Style = "";
                    System.Windows.Forms.HtmlElement body = doc.Body;
                    body.Style = body.Style + @";font-family:"+FontFamily.ToString();
                    DebugText = "";

                    // Stays 1 if the registry key or value is missing; the 0.93 factor applies
                    // only when a value was read, including one outside 0 to 4.
                    double multiple = 1;

                    Microsoft.Win32.RegistryKey myKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey ("Software\\Microsoft\\Internet Explorer\\International\\Scripts\\3",false);
        
                    if (myKey != null){
                        DebugText += "keyopen";
                        byte[] size = myKey.GetValue("IEFontSize") as byte[];
                        myKey.Close();
                        if(size!=null && size.Length>0){
                            DebugText += (" "+size[0].ToString());

                            switch(size[0])
                            {
                                case 0:
                                    multiple=1.4;
                                    break;
                                case 1:
                                    multiple=1.25;
                                    break;
                                case 2:
                                    multiple=1.05;
                                    break;
                                case 3:
                                    multiple=0.95;
                                    break;
                                case 4:
                                    multiple=0.8;
                                    break;
                            }
                            multiple *= 0.93;
                        }
                    }else{
                        DebugText = "fontkey == null";
                    }

                    // Example: stored value 2 gives 1.05 * 0.93 = 0.9765; with FontSize 12 and
                    // zoomValue 12 that is 97.65, rounded to font-size 98%. With no key and
                    // FontSize raised from 12 to 15 it gives 125%.
                    double delta = (multiple * ((double)GetValue(FontSizeProperty)))/ zoomValue;
                    int intDelta = (int)Math.Round(100 * delta);
                    System.Windows.Forms.HtmlElement body2 = doc.Body;
                    body2.Style = body2.Style + @";font-size:"+intDelta+"%";
                }
            }

            if (e.Property == BackgroundProperty) {
                if(axWebBrowser!=null){
                    System.Windows.Forms.HtmlDocument doc = axWebBrowser.Document;
                    if (doc ==null || doc.Body == null)
                        return;
                    // Non-solid brushes fall back to white background and black text via
                    // ToDrawingColor.
                    doc.BackColor = ToDrawingColor(Background, Brushes.White);
                    doc.ForeColor = ToDrawingColor(Foreground, Brushes.Black);
                }

                // Only a real clearing of Background triggers this; the synthetic call from
                // DocumentCompleted passes null for both values and skips it, and an early return
                // above also skips it when the document is not ready.
                if (e.NewValue == null && e.OldValue != null) {
                   Dispatcher.BeginInvoke(new Action(delegate() {
                           Foreground = Brushes.White;
                       }));
                }
            }
        }
        public PreviewControl() {
            // Must be set before InitializeComponent, because property callbacks raised while the
            // XAML loads already check it.
            config.IsRuntimeMode = !DesignerProperties.GetIsInDesignMode(this);
            InitializeComponent();
            infoPanel = this.FindResource("infoPanel") as FrameworkElement;
            zoomValue = (double)GetValue(FontSizeProperty);
            Loaded += PreviewControl_Loaded;
        }


        private void PreviewControl_Loaded(object sender, RoutedEventArgs e)
        {
            // configFile and configPrefix must be set before the control loads; they are used here
            // and in anno_SizeChanged.
            cfg = new ConfigFile(configFile);
            if(orientation == Orientation.Vertical){
                // Vertical mode stacks image, annotation and content in rows and collapses the two
                // extra columns to zero width.
                annoBox.SetValue(Grid.ColumnProperty, 0);
                annoBox.SetValue(Grid.RowProperty, 1);
                contentPanel.SetValue(Grid.ColumnProperty, 0);
                contentPanel.SetValue(Grid.RowProperty, 2);
                split1.HorizontalAlignment = HorizontalAlignment.Stretch;
                split1.VerticalAlignment = VerticalAlignment.Bottom;
                split2.HorizontalAlignment = HorizontalAlignment.Stretch;
                split2.VerticalAlignment = VerticalAlignment.Bottom;
                split2.SetValue(Grid.ColumnProperty, 0);
                split2.SetValue(Grid.RowProperty, 1);
                annoColumn.Width = contentColumn.Width = new GridLength(0);
                if (config.IsRuntimeMode){
                    try{
                        // Saved values are star weights written by anno_SizeChanged; the catch
                        // uses its own defaults (0.2 for the image row) that differ from the
                        // GetDouble defaults.
                        imageRow.Height = new GridLength(cfg.GetDouble(configPrefix + "\\r1", 0.3), GridUnitType.Star);
                        annoRow.Height = new GridLength(cfg.GetDouble(configPrefix + "\\r2", 0.33), GridUnitType.Star);
                        contentRow.Height = new GridLength(cfg.GetDouble(configPrefix + "\\r3", 0.2), GridUnitType.Star);
                    }catch{
                        imageRow.Height = new GridLength(0.2, GridUnitType.Star);
                        annoRow.Height = new GridLength(0.3, GridUnitType.Star);
                        contentRow.Height = new GridLength(0.2, GridUnitType.Star);
                    }
                }
                // Loaded can fire again when the control is re-added to a tree; the Parent check
                // keeps infoPanel from being inserted twice.
                if(infoPanel.Parent == null){
                    imagesPanel.Children.Insert(0,infoPanel);
                }
            }else{
                annoRow.Height = contentRow.Height = new GridLength(0);
                if(config.IsRuntimeMode){
                    try{
                        imageColumn.Width = new GridLength(cfg.GetDouble(configPrefix + "\\c1", 0.3), GridUnitType.Star);
                        annoColumn.Width = new GridLength(cfg.GetDouble(configPrefix + "\\c2", 0.38), GridUnitType.Star);
                        contentColumn.Width = new GridLength(cfg.GetDouble(configPrefix + "\\c3", 0.2), GridUnitType.Star);
                    }catch{
                        imageColumn.Width = new GridLength(0.3, GridUnitType.Star);
                        annoColumn.Width = new GridLength(0.38, GridUnitType.Star);
                        contentColumn.Width = new GridLength(0.2, GridUnitType.Star);
                    }
                }
                if(infoPanel.Parent == null){
                    contentPanel.Children.Insert(0,infoPanel);
                }
            }
            infoPanel.Visibility=(extDataGrid==null)?Visibility.Collapsed: Visibility.Visible;
        }

        /// <summary>
        /// Runs after DocumentText is assigned in _initPreview; the browser host stays collapsed
        /// until this shows it, so an empty annotation leaves it hidden.
        /// </summary>
        private void axWebBrowser_DocumentCompleted(object sender , System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {

            if(Preview==null || string.IsNullOrWhiteSpace(Preview.Anno))
                return;

            // Reapplies font and colours to the newly loaded document by replaying property
            // changes with dummy values.
            OnPropertyChanged(new DependencyPropertyChangedEventArgs(FontSizeProperty, null, null));
            
            OnPropertyChanged(new DependencyPropertyChangedEventArgs(BackgroundProperty, null, null));
            //delay for a while for xml rendering
            Dispatcher.BeginInvoke(new Action(delegate() {
                    webhost.Visibility = System.Windows.Visibility.Visible;
                }));
        }

        /// <summary>
        /// Only link clicks with a fragment are intercepted; the initial about:blank load and
        /// fragment-less URLs go through untouched.
        /// </summary>
        private void axWebBrowser_Navigating(object sender, System.Windows.Forms.WebBrowserNavigatingEventArgs e) {
            if (e.Url == null) 
                return;

            if (e.Url.Equals("about:blank")) 
                return;

            if (e.Url.Fragment == "") 
                return;
            
            // Such navigation never happens inside the control; http, https and mailto links go to
            // the system shell handler and other schemes are simply dropped.
            e.Cancel = true;
            if (e.Url.Scheme == Uri.UriSchemeHttp || e.Url.Scheme == Uri.UriSchemeHttps || e.Url.Scheme == Uri.UriSchemeMailto)
                Process.Start(e.Url.ToString());
        }
        /// <summary>
        /// Remembers the item last shown so repeated calls for the same Preview do no work unless
        /// reload is requested.
        /// </summary>
        private PreviewBase lastPrev{get; set; }
        /// <summary>
        /// reload is true when called from Anno_CB, so a new annotation on the same item still
        /// refreshes the view.
        /// </summary>
        private void _initPreview(bool reload = false) {
            if(!config.IsRuntimeMode)
                return;
            // no reload if last preview is same
            if (lastPrev == Preview && !reload)
                return;
            lastPrev = Preview;

            if(Preview == null ){
                AppUtilities.AnimationOpacity(imagesBox,false);
                AppUtilities.AnimationOpacity(contentGrid,false);
            }
            else{
                AppUtilities.AnimationOpacity(imagesBox,true);
                AppUtilities.AnimationOpacity(contentGrid,true);
                AppUtilities.ScrollToHome(imagesBox,textbox,errorBox,contentBox);
            }
            // Error path: the browser is disposed and the field always set to null, then the error
            // box shows the file path and either the not-found or the load-error text.
            if (Preview == null || Preview.status != LOADSTATUS.ok) {
                textbox.Text = "";
                if (axWebBrowser != null) axWebBrowser.Dispose(); axWebBrowser = null;
                webhost.Child = null;
                errorBox.Visibility = Visibility.Collapsed;

                if(Preview!=null){
                    // there are file processing messages in it
                    try{
                        // Path parsing failures are ignored so the error box still appears.
                        catalogText.Text=AppUtilities.GetDirectoryName(Preview.filePath);
                        fileText.Text = AppUtilities.GetFileName(Preview.filePath);
                    }catch{}


                    if( Preview.status == LOADSTATUS.file_not_found ) {
                        notFoundDesc.Visibility = notFoundText.Visibility = Visibility.Visible;
                        loadErrorText.Visibility = loadErrorBox.Visibility = Visibility.Collapsed;
                    }
                    if( Preview.status == LOADSTATUS.load_error ) {
                        notFoundDesc.Visibility = notFoundText.Visibility = Visibility.Collapsed;
                        // For load errors Anno carries the error message instead of an annotation,
                        // so the message box is hidden when Anno is blank.
                        loadErrorBox.Visibility = string.IsNullOrWhiteSpace(Preview.Anno)? Visibility.Collapsed : Visibility.Visible;
                        errorText.Text = Preview.Anno;
                    }

                    errorBox.Visibility = Visibility.Visible;
                }
            } else {                
                // All three views are collapsed first; the text view is shown directly below,
                // while the HTML host waits for DocumentCompleted.
                webhost.Visibility = textbox.Visibility = errorBox.Visibility = Visibility.Collapsed;
                if(Preview.IsAnnoHtml){
                    // The browser is created lazily on the first HTML preview and reused while
                    // later previews stay HTML.
                    if (axWebBrowser == null) {
                        axWebBrowser = new System.Windows.Forms.WebBrowser();
                        webhost.Child = axWebBrowser;
                        axWebBrowser.DocumentCompleted += axWebBrowser_DocumentCompleted;
                        axWebBrowser.Navigating += axWebBrowser_Navigating;
                        try{
                            // Reflection tries to switch the browser to silent mode; any failure
                            // is swallowed by the empty catch so creation still finishes.
                            dynamic ax = axWebBrowser.GetType().InvokeMember("ActiveXInstance",System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.GetProperty,null,axWebBrowser,new object[] {});
                            if(ax!=null){
                                ax.Silent = true;
                            }
                            System.Reflection.FieldInfo webr = typeof(System.Windows.Controls.WebBrowser).GetField("_axIWebBrowser2",System.Reflection.BindingFlags.Instance|System.Reflection.BindingFlags.NonPublic);
                            if(webr!=null){
                                object webr2 = webr.GetValue(axWebBrowser);
                                if(webr2!=null){
                                    webr2.GetType().InvokeMember("Silent",System.Reflection.BindingFlags.SetProperty,null,webr2,new object[] {true});
                                }
                            }
                        }catch{}
                        CoInternetSetFeatureEnabled(21, 2, true);
                    }
                    axWebBrowser.DocumentText = Preview.Anno;

                }else{
                    if (axWebBrowser != null) axWebBrowser.Dispose(); axWebBrowser = null;
                    webhost.Child = null;
                    textbox.Text = Preview.Anno;
                    textbox.Visibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Runs for each Preview change; the control owns previews assigned to it and disposes the
        /// one being replaced.
        /// </summary>
        protected void PreviewChanged(PreviewBase prev) {
            if(!config.IsRuntimeMode)
                return;
            if (prev != null)
                prev.Dispose();
            // The old binding is removed before the new one is set; clearing or rebinding Anno can
            // already call _initPreview(true) via Anno_CB, and the direct call below then returns
            // early because lastPrev matches, so it only does work when Anno stayed null
            // throughout.
            ClearValue(AnnoProperty);
            Anno = null;
            if (Preview != null) {
                Binding bind = new Binding("Anno");
                bind.Source = Preview;
                SetBinding(AnnoProperty, bind);
            }
            _initPreview();

            if (Preview != null){
                // Image loading starts after the view is reset and is given the dispatcher of this
                // control.
                Preview.initImages(Dispatcher);
            }
        }

        public PreviewBase Preview {
            get { return (PreviewBase)GetValue(PreviewProperty); }
            set { SetValue(PreviewProperty, value); }
        }

        private static void PreviewChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            (o as PreviewControl).PreviewChanged(e.OldValue as PreviewBase);
        }

        public string Anno {
            get { return (string)GetValue(AnnoProperty); }
            set { SetValue(AnnoProperty, value); }
        }

        private static void Anno_CB(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            (o as PreviewControl)._initPreview(true);
        }

        /// <summary>
        /// With CanDragImage set, the Image's Tag is offered as copy data; the double-click check
        /// runs after DoDragDrop returns.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //Drag
            if(CanDragImage && sender is Image){
                object data = (sender as Image).Tag;
                DragDrop.DoDragDrop((sender as Image), data, DragDropEffects.Copy);
            }
            if(e.ClickCount == 2){
                _showImage();
            }
        }


        private void _showImage(){
            ImageInfo info = imagesBox.SelectedItem as ImageInfo;
            if(info != null){
                AppUtilities.showImage(info.BmpImage);
            }
        }
        private void KeyEventHandler(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return ){
                _showImage();
            }
            // Passes the selected ImageInfo itself as sender, which takes the first branch of
            // miCopyImage_Click.
            if(e.Key == Key.C && (Keyboard.Modifiers & ModifierKeys.Control) > 0 ) {
                if(imagesBox.SelectedItem != null){
                    miCopyImage_Click(imagesBox.SelectedItem,null);
                }
            }

        }

        /// <summary>
        /// Stores each panel size as a fraction of the whole control; these are the star weights
        /// Loaded reads back. Example: width 1000 with a 300-pixel image column saves c1 = 0.3.
        /// </summary>
        private void anno_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if(cfg==null)
                return;
            if(!config.IsRuntimeMode)
                return;

            if(orientation == Orientation.Vertical ){
                cfg.SetData(configPrefix+@"\r1",imageRow.ActualHeight/this.ActualHeight);
                cfg.SetData(configPrefix+@"\r2",annoRow.ActualHeight/this.ActualHeight);
                cfg.SetData(configPrefix+@"\r3",contentRow.ActualHeight/this.ActualHeight);
            }else{
                cfg.SetData(configPrefix+@"\c1",imageColumn.ActualWidth/this.ActualWidth);
                cfg.SetData(configPrefix+@"\c2",annoColumn.ActualWidth/this.ActualWidth);
                cfg.SetData(configPrefix+@"\c3",contentColumn.ActualWidth/this.ActualWidth);
            }
        }

        public FrameworkElement externalAnno {
            get { return (FrameworkElement)GetValue(externalAnnoProperty); }
            set { SetValue(externalAnnoProperty, value); }
        }

        public DataGrid extDataGrid 
        {
            get { return (DataGrid)GetValue(extDataGridProperty); }
            set { SetValue(extDataGridProperty, value); }
        }

        public string DebugText 
        {
            get { return (string)GetValue(DebugTextProperty); }
            set { SetValue(DebugTextProperty, value); }
        }

        /// <summary>
        /// Reports the current star weights, not pixel widths; the local copy guards against the
        /// delegate being cleared between the check and the call.
        /// </summary>
        private void Border_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Action<double,double,double> cwChanged = ColumnSizeChanged;
            if( cwChanged == null )
                return;
            cwChanged(imageColumn.Width.Value,annoColumn.Width.Value,contentColumn.Width.Value);
        }

        public Action<double,double,double> ColumnSizeChanged {get; set;}
        /// <summary>
        /// Takes the same three star weights that Border_SizeChanged sends through
        /// ColumnSizeChanged and applies them to the columns.
        /// </summary>
        public void externalSizeChanged(double img, double anno, double content){
            imageColumn.Width = new GridLength(img,GridUnitType.Star);
            annoColumn.Width = new GridLength(anno,GridUnitType.Star);
            contentColumn.Width = new GridLength(content,GridUnitType.Star);
        }

        /// <summary>
        /// sender is either an ImageInfo, from the Ctrl+C handler, or an element whose Tag holds an
        /// ImageInfo.
        /// </summary>
        private void miCopyImage_Click(object sender, RoutedEventArgs e)
        {
            BitmapImage bmp;
            if(sender is ImageInfo)
                bmp = (sender as ImageInfo).BmpImage;
            else
                bmp = ((sender as FrameworkElement).Tag as ImageInfo).BmpImage;

            Clipboard.SetImage(bmp);
        }

        /// <summary>
        /// Converts a WPF brush to a System.Drawing colour for the HTML document, falling back to
        /// def for null or non-solid brushes.
        /// </summary>
        internal static System.Drawing.Color ToDrawingColor(Brush v0, SolidColorBrush def){
            SolidColorBrush v = v0 as SolidColorBrush;
            if(v == null)
                v = def;
            Color c = v.Color;
            return System.Drawing.Color.FromArgb(c.A,c.R,c.G,c.B);
        }
    }
}
