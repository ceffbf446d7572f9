/*
 * Holds what a reader is opened with: the file, config, history item, F5 key action and error.
 */
using System;
using System.Windows.Input;

namespace Base {
    public class ReaderInfo {
        public string       file      { get; set; }
        public ConfigFile   config    { get; set; }
        public HistoryItem  history   { get; set; }
        public Action<Key>  F5Action  { get; set; }
        public string       error     { get; internal set; }
        }
    }
