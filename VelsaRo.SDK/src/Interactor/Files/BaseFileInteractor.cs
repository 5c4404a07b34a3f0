namespace VelsaRo.SDK.Interactor.Files
{
	/// <summary>
	/// An interactor that reads files; the core sets the delay before a new file is read.
	/// </summary>
	public abstract class BaseFileInteractor : IBaseKkmInteractor
	{
		public int FileReadDelay { get; set; }
		public PluginContext Context { get; set; }
		public abstract void IsStartPossible();
		public abstract bool Init();
		public abstract bool Shutdown();
		public abstract bool IsWorking();
		public abstract string GetInteractorName();
	}
}
