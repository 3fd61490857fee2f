/*
 * Holds the serialized global flora tuning values and records which of them changed. Each setter
 * compares the old and new value and, when they differ, sets the matching bit in a pending mask.
 * ChangeCheck passes the accumulated mask to the onChangeCheck subscriber and then clears it, so
 * many property writes are reported together in one call. The copy constructor carries over the
 * values and the pending mask, but not the subscribers.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace ZenneDor.Flora
{
    [Serializable]
    public class FloraGlobalData
    {
        public const bool TreesEnabled = false;

        /// <summary>
        /// Pending changes since the last ChangeCheck. It is not serialized, so a deserialized
        /// instance starts with no bits set.
        /// </summary>
        [NonSerialized] protected FloraGlobalChangedFlags m_changedFlags;

        [SerializeField] private float m_CameraCellDistanceModifier = 1;

        public Action<FloraGlobalChangedFlags> onChangeCheck;

        [SerializeField] private int m_cameraCellGlobalSubdivisionModifier = 0;

        [SerializeField] private float m_objectGlobalDensityModifier = 1;

        [SerializeField] private float m_objectGlobalDistanceModifier = 1;

        public FloraGlobalData(FloraGlobalData other)
        {
            m_CameraCellDistanceModifier = other.m_CameraCellDistanceModifier;
            m_cameraCellGlobalSubdivisionModifier = other.m_cameraCellGlobalSubdivisionModifier;
            m_objectGlobalDensityModifier = other.m_objectGlobalDensityModifier;
            m_objectGlobalDistanceModifier = other.m_objectGlobalDistanceModifier;
            m_changedFlags = other.m_changedFlags;
        }

        public FloraGlobalData()
        {
        }

        /// <summary>
        /// This property is backed by m_CameraCellDistanceModifier and raises the
        /// CameraCellDistanceModifier flag, despite its terrain tile name.
        /// </summary>
        public float TerrainTileGlobalDistanceModifier
        {
            get => m_CameraCellDistanceModifier;
            set
            {
                // The condition is true for any inequality: changing 1 to 1.5 gives 0.5 and sets
                // the flag, while writing the same value leaves the mask untouched.
                if (Math.Abs(m_CameraCellDistanceModifier - value) > 0)
                    m_changedFlags |= FloraGlobalChangedFlags.CameraCellDistanceModifier;
                m_CameraCellDistanceModifier = value;
            }
        }

        public int CameraCellGlobalSubdivisionModifier
        {
            get => m_cameraCellGlobalSubdivisionModifier;
            set
            {
                if (m_cameraCellGlobalSubdivisionModifier != value)
                    m_changedFlags |= FloraGlobalChangedFlags.CameraCellGlobalSubdivisionModifier;
                m_cameraCellGlobalSubdivisionModifier = value;
            }
        }

        public void ChangeCheck()
        {
            onChangeCheck?.Invoke(m_changedFlags);
            // The mask is reset after notifying, so the next ChangeCheck reports only later
            // changes. The bits are cleared even when nobody is subscribed.
            m_changedFlags = 0;
        }

        public float ObjectGlobalDensityModifier
        {
            get => m_objectGlobalDensityModifier;
            set
            {
                if (Math.Abs(m_objectGlobalDensityModifier - value) > 0)
                    m_changedFlags |= FloraGlobalChangedFlags.ObjectGlobalDensityModifier;
                m_objectGlobalDensityModifier = value;
            }
        }

        public float ObjectGlobalDistanceModifier
        {
            get => m_objectGlobalDistanceModifier;
            set
            {
                if (Math.Abs(m_objectGlobalDistanceModifier - value) > 0)
                    m_changedFlags |= FloraGlobalChangedFlags.ObjectGlobalDistanceModifier;
                m_objectGlobalDistanceModifier = value;
            }
        }
    }
}
