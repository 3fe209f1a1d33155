using System;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.UI;

public enum TitleBuildState
{
BuildIn,
StartBuildOut,
EndBuildOut
}

/// <summary>
/// Carries the title state to TitleStateChange listeners.
/// </summary>
public class TitleBuildArgs : EventArgs
{
public TitleBuildState State;
}
