using System;
using UnityEngine;

namespace PrinoLix
{
	/// <summary>
	/// Sits on a text that holds links; a press on a link passes the link's id to _OnHandleLink.
	/// </summary>
	public class HyperlinkHandler : MonoBehaviour
	{
		public event Action<string> _OnHandleLink;

		/// <summary>
		/// The link with this id was pressed.
		/// </summary>
		public void HandleLink(string linkId)
		{
			if (string.IsNullOrEmpty(linkId))
			{
				return;
			}

			if (_OnHandleLink != null)
			{
				_OnHandleLink(linkId);
			}
		}
	}
}
