/*
 * Plain serializable records holding the per-type placement, click and visual settings for trunks,
 * switches and warp portals, with no behaviour of their own.
 */
using System;
using UnityEngine;

namespace PRIDALIN.DQ2
{
    /// <summary>
    /// Without the Serializable attribute Unity would neither save these nested objects nor show
    /// their fields in the inspector.
    /// </summary>
    [Serializable]
    public class TrunkDef
    {
        public TrunkType type;
        public Vector2 positionOffset;
        public bool clickable;

        /// <summary>
        /// Header only adds an inspector label above the fields that follow and does not change how
        /// they are stored.
        /// </summary>
        [Header("Visual")]
        public float sortOrderOffset;
        public Sprite normalPalette;
        public int palleteVariation;
        public TinyAnimationClip idle;
        public TinyAnimationClip idleFG;
        public TinyAnimationClip open;
        public TinyAnimationClip itemEnter;
        public TinyAnimationClip itemEnterFG;
        public TinyAnimationClip close;

        /// <summary>
        /// The 0.5 initializer only applies when an instance is first created, since a radius
        /// already saved in serialized data overwrites it.
        /// </summary>
        public float stepOnRadius = 0.5f;
    }

    [Serializable]
    public class SwitchDef
    {
        public SwitchType type;
        public bool clickable;

        [Header("Visual")]
        public float sortOrderOffset;
        public Sprite normalPalette;
        public int palleteVariation;

        public Vector2 sessUIOffset;

        public SwitchClips leftSwitchClips;
        public SwitchClips rightSwitchClips;
        public SwitchClips centerSwitchClips;

        public float stepOnRadius = 0.5f;
    }

    [Serializable]
    public class WarpPortalDef
    {
        public WarpPortalType type;
        public Vector2 positionOffset;

        [Header("Visual")]
        public float sortOrderOffset;
        public Sprite normalPalette;
        public int palleteVariation;
        public TinyAnimationClip activeClip;

        public float stepOnRadius = 0.5f;
    }
}
