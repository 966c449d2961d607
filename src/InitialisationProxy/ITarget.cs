namespace InitialisationProxy
{
	/// <summary>
	/// A scene object that the initialisation proxy starts and then polls until it reports FINISHED.
	/// </summary>
	public interface ITarget
	{
		InitialisationState _pInitialisationState { get; set; }

		void OnStartInitialising();

		InitialisationState OnUpdateInitialising();
	}
}
