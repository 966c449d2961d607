using _ContentAssets.Project.Scripts.Common;
using UnityEngine;
using System;
using TMPro;

/// <summary>
/// Holds values and references to relevant gameobject
/// on UI so displaying gathered level items is easier
/// </summary>
[Serializable]
public class LevelBundleUIElement
{
	#region Serialized members

	/// <summary>
	/// Which bundle item this entry displays; the element and text below are the scene objects
	/// shown for it.
	/// </summary>
	[SerializeField] private ControllerBundles.eBundleItem _bundleItem;
	[SerializeField] private GameObject _elementObj;
	[SerializeField] private TMP_Text _elementText;

	#endregion

	#region Properties

	/// <summary>
	/// Read-only accessors so callers can update the display without reassigning the serialized
	/// references.
	/// </summary>
	public GameObject _pElementObj { get { return _elementObj; } }
	public TMP_Text _pElementText { get { return _elementText; } }
	public ControllerBundles.eBundleItem _pBundleItem { get { return _bundleItem; } }

	#endregion

}
