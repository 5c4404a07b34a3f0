namespace VelsaRo.SDK.Interactor
{
	/// <summary>
	/// Reads cheques from one kind of cash register.
	/// </summary>
	public interface IBaseKkmInteractor
	{
		PluginContext Context { get; set; }

		/// <summary>
		/// Throws when the interactor cannot start here.
		/// </summary>
		void IsStartPossible();
		bool Init();
		bool Shutdown();
		bool IsWorking();
		string GetInteractorName();
	}
}
