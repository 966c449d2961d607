using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A boolean state that several requesters may ask for. Each requester is kept in the set of the
/// state it last asked for; the state is the opposite of the default while any requester holds a
/// request for it, and the default otherwise. The change callback runs whenever the resulting
/// state differs from the current one.
/// </summary>
public class BooleanStateRequests
{
    /// <summary>
    /// What identifies a requester: the source object itself, or the source's type (so every
    /// instance of one class counts as one requester).
    /// </summary>
    public enum ERequestField
    {
        SOURCE,
        SOURCE_TYPE,
    }

    private readonly Action<bool> _onStateChange;
    private readonly Func<bool> _getState;
    private readonly bool _defaultState;
    private readonly ERequestField _requestField;

    private readonly HashSet<object> _requestersTrue = new HashSet<object>(ReferenceEqualityComparer.Instance);
    private readonly HashSet<object> _requestersFalse = new HashSet<object>(ReferenceEqualityComparer.Instance);

    public BooleanStateRequests(Action<bool> onStateChange, Func<bool> getState, bool defaultState, ERequestField requestField)
    {
        _onStateChange = onStateChange;
        _getState = getState;
        _defaultState = defaultState;
        _requestField = requestField;

        ApplyState();
    }

    public void RequestState(bool state, object source)
    {
        if (source == null)
        {
            Debug.LogError("[BooleanStateRequests] RequestState: null source");
            return;
        }

        object requester = _requestField == ERequestField.SOURCE_TYPE ? source.GetType() : source;

        (state ? _requestersFalse : _requestersTrue).Remove(requester);
        (state ? _requestersTrue : _requestersFalse).Add(requester);

        ApplyState();
    }

    private void ApplyState()
    {
        HashSet<object> nonDefaultRequesters = _defaultState ? _requestersFalse : _requestersTrue;
        bool wantedState = nonDefaultRequesters.Count > 0 ? !_defaultState : _defaultState;

        if (_getState == null || _getState() != wantedState)
        {
            _onStateChange?.Invoke(wantedState);
        }
    }
}
