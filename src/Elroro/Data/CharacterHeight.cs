/*
 * Holds one shared, writable static table of five float offsets, read by index.
 */
using UnityEngine;

namespace Elroro.Data
{
    public class CharacterHeight
    {
        public static float[] Offsets = { 0.00f, 0.14f, -0.05f, 0.16f, -0.18f };
    }
}
