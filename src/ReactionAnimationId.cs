/*
 * Names reaction animations by integer id. The values are set explicitly and are not in order, so
 * each entry is identified by its number, not its position, and a new entry needs a number not yet
 * used.
 */
using UnityEngine;

using CameraLocation = CameraParent.TransformAnalogue;

public enum ReactionAnimationId
{
SadPhone = 13,
CarDriveStopSign = 10,
KeepyUppy = 7,
ShrugWalk = 143,
GherkinScreen = 19,
Friends = 20,
Car = 21,
SitsUpInBed = 24,
PipeBrush = 28,
DrumKit = 61,
Flowers = 62,
Cake = 63,
DropBall = 73,
PalmTree = 81,
Tent = 82,
/// <summary>
/// From here to GenThinkingA the ids form a separate block starting at 9904, with gaps. The entries
/// after it go back to the lower numbers.
/// </summary>
GenIdleD = 9904,
WaveA = 9905,
WaveB = 9906,
WaitingA = 9907,
GenericDanceA = 9910,
GenericDanceB = 9911,
FacePalmA = 9912,
FrustratedA = 9913,
FrustratedB = 9914,
FrustratedC = 9915,
SadA = 9916,
SadB = 9917,
SitA = 9918,
GenWorriedA = 9920,
GenPositiveA = 9923,
GenPositiveB = 9924,
GenPositiveC = 9925,
GenShrugA = 9926,
GenThinkingA = 9927,
MoneyRain = 83,
CatchBall = 72,
NewLook = 161,
LoveHearts = 12,
HappyPhone = 131,
Cupcake = 102,
Unicycle = 103,
DanceManiac = 111,
PhoneFlick = 151,
NewLookDrop = 163,
PipeBrushDrop = 281,
PipeBrushTwirl = 282,
PoolBomb = 142,
Cheap = 271,
Cheated = 272,
NoteIdea = 261,
BikeHelmet = 251,
Present = 221,
TakePhotos = 183,
Bow = 191,
PizzaParty = 202,
Food = 201,
Italian = 273,
Note = 26,
TVPopcorn = 91,
}
