/*
 * The three steps of the title screen's build-in and build-out, in order.
 */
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
