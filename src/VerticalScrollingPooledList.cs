using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A vertical ScrollingPooledListBase: elements of a fixed height stacked downwards from the top of the scroll
/// view's content. Each frame it works out from the scroll position which elements are in view, gives each of them
/// an element UI (a copy of the element template, reused from the pool) and takes the UI back from those that left
/// the view. The owner is the IOwner found on the list or above it.
/// </summary>
public class VerticalScrollingPooledList : MonoBehaviour, ScrollingPooledListBase
{
	[SerializeField]
	private GameObject _elementTemplate = null;
	[SerializeField]
	private RectTransform _content = null;
	[SerializeField]
	private float _elementHeight = 200.0f;
	[SerializeField]
	private float _spacing = 10.0f;
	/// <summary>Element UIs kept ready beyond the ones in view, so a fast scroll does not show gaps.</summary>
	[SerializeField]
	private int _extraElements = 1;

	private ScrollRect _scrollRect;
	private ScrollingPooledListBase.IOwner _owner;
	private readonly Dictionary<int, GameObject> _elementsInUse = new Dictionary<int, GameObject>();
	private readonly Stack<GameObject> _pool = new Stack<GameObject>();
	private int _elementCount = -1;

	public ScrollRect _pScrollRect
	{
		get
		{
			if (_scrollRect == null)
			{
				_scrollRect = GetComponentInChildren<ScrollRect>(true);
			}
			return _scrollRect;
		}
	}

	private ScrollingPooledListBase.IOwner _pOwner
	{
		get
		{
			if (_owner == null)
			{
				_owner = GetComponentInParent<ScrollingPooledListBase.IOwner>();
			}
			return _owner;
		}
	}

	private float _pStride
	{
		get { return Mathf.Max(_elementHeight + _spacing, 1.0f); }
	}

	private void Awake()
	{
		// The template only serves to copy from.
		if (_elementTemplate != null)
		{
			_elementTemplate.SetActive(false);
		}
	}

	private void OnDisable()
	{
		ReleaseAll();
	}

	private void LateUpdate()
	{
		UpdateElements();
	}

	private void UpdateElements()
	{
		ScrollingPooledListBase.IOwner owner = _pOwner;
		if (owner == null || _elementTemplate == null)
		{
			return;
		}

		int count = Mathf.Max(owner._pElementCount, 0);
		if (count != _elementCount)
		{
			// A new element count reassigns everything.
			ReleaseAll();
			_elementCount = count;
		}

		float contentHeight = count * _pStride - (count > 0 ? _spacing : 0.0f);
		RectTransform content = _content != null ? _content : transform as RectTransform;
		if (_content != null)
		{
			_content.sizeDelta = new Vector2(_content.sizeDelta.x, contentHeight);
		}

		// verticalNormalizedPosition is 1 at the top and 0 at the bottom of the content.
		float viewHeight = GetViewHeight();
		float scrollRange = Mathf.Max(contentHeight - viewHeight, 0.0f);
		float normalised = _pScrollRect != null ? Mathf.Clamp01(_pScrollRect.verticalNormalizedPosition) : 1.0f;
		float offsetFromTop = (1.0f - normalised) * scrollRange;

		int first = Mathf.Max((int)(offsetFromTop / _pStride) - _extraElements, 0);
		int last = Mathf.Min(Mathf.CeilToInt((offsetFromTop + viewHeight) / _pStride) + _extraElements, count) - 1;

		List<int> leaving = null;
		foreach (int index in _elementsInUse.Keys)
		{
			if (index < first || index > last)
			{
				(leaving ?? (leaving = new List<int>())).Add(index);
			}
		}
		if (leaving != null)
		{
			foreach (int index in leaving)
			{
				Release(index);
			}
		}

		for (int index = first; index <= last; index++)
		{
			if (!_elementsInUse.ContainsKey(index))
			{
				GameObject elementUI = Take(content);
				_elementsInUse[index] = elementUI;
				RectTransform elementRect = elementUI.transform as RectTransform;
				if (elementRect != null)
				{
					elementRect.anchoredPosition = new Vector2(elementRect.anchoredPosition.x, -index * _pStride);
				}
				owner.InitialiseElementUI(elementUI, index);
			}
		}
	}

	private float GetViewHeight()
	{
		RectTransform viewport = _pScrollRect != null ? _pScrollRect.viewport : transform as RectTransform;
		return viewport != null ? Mathf.Max(viewport.rect.height, 0.0f) : 0.0f;
	}

	private GameObject Take(Transform parent)
	{
		GameObject elementUI = null;
		while (elementUI == null && _pool.Count > 0)
		{
			elementUI = _pool.Pop();
		}

		if (elementUI == null)
		{
			elementUI = Instantiate(_elementTemplate, parent);
			elementUI.name = _elementTemplate.name + "_" + (_elementsInUse.Count + _pool.Count);
		}

		elementUI.SetActive(true);
		return elementUI;
	}

	private void Release(int index)
	{
		GameObject elementUI;
		if (!_elementsInUse.TryGetValue(index, out elementUI))
		{
			return;
		}

		_elementsInUse.Remove(index);
		if (elementUI == null)
		{
			return;
		}

		if (_owner != null)
		{
			_owner.UninitialiseElementUI(elementUI, index);
		}
		elementUI.SetActive(false);
		_pool.Push(elementUI);
	}

	private void ReleaseAll()
	{
		foreach (int index in new List<int>(_elementsInUse.Keys))
		{
			Release(index);
		}
		_elementCount = -1;
	}
}
