using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WelviZa.Cleaner
{
	/// <summary>
	/// One row of the sync report: a step's name, its count, time and outcome. The rows sit in an
	/// auto-generated grid and are changed from worker threads, so every property raises change.
	/// </summary>
	public class ProgressMsg : INotifyPropertyChanged
	{
		public ProgressMsg(string name) => this.name = name;

		public string name { get; }
		public string message { get => mmessage; set { mmessage = value; OnChanged(); } }
		public string error { get => merror; set { merror = value; OnChanged(); } }
		public int progress { get => mprogress; set { mprogress = value; OnChanged(); } }
		public long Timer { get => mtimer; set { mtimer = value; OnChanged(); } }
		public bool IsRunning { get => mIsRunning; set { mIsRunning = value; OnChanged(); } }
		public bool IsOk { get => mIsOk; set { mIsOk = value; OnChanged(); } }
		public bool HasError { get => mHasError; set { mHasError = value; OnChanged(); } }

		string mmessage;
		string merror;
		int mprogress;
		long mtimer;
		bool mIsRunning;
		bool mIsOk;
		bool mHasError;

		public event PropertyChangedEventHandler PropertyChanged;
		void OnChanged([CallerMemberName] string name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
	}

	/// <summary>The text of one .inp entry of an INPX package.</summary>
	public class InpData
	{
		public string Name;
		public string data;
		public int len;
	}
}
