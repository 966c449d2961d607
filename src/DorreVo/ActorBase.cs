/*
 * A three-step priority scale and bit flags that can be combined.
 */
using UnityEngine;
using PrinoLix;

namespace DorreVo
{
	public enum ePriority
	{
		LOW = -200,
		MEDIUM = 0,
		HIGH = 200,
	}

	[System.Flags]
	public enum eFlagsActorBase
	{
		IN_USE = 1<<0,
		IS_ALIVE = 1<<1,
	}
}
