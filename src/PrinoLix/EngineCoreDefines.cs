namespace PrinoLix
{
	/// <summary>
	/// Initialize Type
	/// </summary>
	public enum EInitializeType
	{
		/// <summary>
		/// Chooses when a component initialises: on Unity's Awake or Start, by an explicit call, or
		/// through the init facade.
		/// </summary>
		AWAKE,
		START,
		MANUAL,
		INIT_FACADE,
	}

	/// <summary>
	/// Target Platform
	/// </summary>
	public enum ETargetPlatform
	{
		/// <summary>
		/// NULL is zero so an unassigned platform does not match any real target.
		/// </summary>
		NULL = 0,
		STANDALONE,
		ANDROID,
		IOS,
		WEBPLAYER,
		WEBGL,
		WSA,
		TVOS,
		SWITCH,
	}

	/// <summary>
	/// Update Type
	/// </summary>
	public enum EUpdateType
	{
		/// <summary>
		/// UPDATE is zero, so the default is the per-frame Unity update; MANUAL leaves ticking to
		/// the caller.
		/// </summary>
		UPDATE = 0,
		FIXED_UPDATE,
		LATE_UPDATE,
		MANUAL,
	}

	/// <summary>
	/// Object Instantiator Interface
	/// </summary>
	public interface IObjectInstantiator
	{
		/// <summary>
		/// Create a new instance of the Object
		/// </summary>
		/// <returns>The instance</returns>
		UnityEngine.Object CreateInstance();

		/// <summary>
		/// Destroy an instance of the Object
		/// </summary>
		/// <param name="inst">Instance of Object created via CreateInstance</param>
		void DestroyInstance( UnityEngine.Object inst );

		/// <summary>
		/// Indicate that instances can be re-used
		/// </summary>
		bool _pCanReuseInstances { get; }
	}

	/// <summary>
	/// Data Path Read Only
	/// </summary>
	public interface IDataPathReadOnly
	{
		/// <summary>
		/// List of sub-elements
		/// </summary>
		System.Collections.Generic.IList<string> _pElements { get; }

		/// <summary>
		/// List of indices (where applicable)
		/// </summary>
		System.Collections.Generic.IList<int?> _pIndices	{ get; }

		/// <summary>
		/// Get the full path as a string
		/// </summary>
		string _pFullPath { get; }

		/// <summary>
		/// Get a Subpath from this DataPath
		/// </summary>
		/// <param name="startIndex"> Start index </param>
		/// <param name="length"> Length of subpath. -1 indictaes to the end</param>
		/// <returns></returns>
		IDataPathReadOnly Subpath(  int startIndex, int length=-1 );
	}

	/// <summary>
	/// Target Platform
	/// </summary>
	public static class TargetPlatform
	{
		/// <summary>
		/// Fixed at compile time to ANDROID, so code comparing against it never takes any other
		/// platform branch.
		/// </summary>
		public const ETargetPlatform CURRENT =
			ETargetPlatform.ANDROID;
	}
}
