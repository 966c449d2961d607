using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A scrolling list that keeps only the element UIs in view, taking them from a pool and handing them back as they
/// scroll out. The list's owner says how many elements there are and fills or clears an element UI when it is
/// given to an element or taken away from it.
/// </summary>
public interface ScrollingPooledListBase
{
	ScrollRect _pScrollRect { get; }

	interface IOwner
	{
		int _pElementCount { get; }

		void InitialiseElementUI(GameObject elementUI, int elementIdx);

		void UninitialiseElementUI(GameObject elementUI, int elementIdx);
	}
}
