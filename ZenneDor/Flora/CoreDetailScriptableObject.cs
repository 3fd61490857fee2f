/*
 * A ScriptableObject asset that stores the settings for one kind of detail mesh, editable in the
 * Unity inspector. It covers the mesh and materials, two tint colors blended by a curve, near and
 * far distances with fades, shadow mode, and the Zprime options. It also holds placement inputs
 * (density, jitter, scale range, rotation, slope, height and noise masks) plus debug drawing
 * options. Every field except m_maxDistSQR is serialized with the asset. Each public property is a
 * plain get/set over one field, with no validation, clamping or change notification, so whatever a
 * caller assigns is stored as is.
 */
using UnityEngine;
using ZenneDor.Flora;
using UnityEngine.Rendering;

namespace ZenneDor.Flora
{
    /// <summary>
    /// Fields are protected rather than private, so subclasses can read and write them directly and
    /// bypass the properties below; a new setting needs both a [SerializeField] field and a
    /// property to be visible to outside code.
    /// </summary>
    [System.Serializable]
    public class CoreDetailScriptableObject : ScriptableObject
    {
        [SerializeField]
        protected string m_name = "Un Named";

        [SerializeField]
        protected Mesh m_mesh;

        /// <summary>
        /// Starts as a one-slot array whose single element is null until a material is assigned in
        /// the inspector or through Mat.
        /// </summary>
        [SerializeField]
        protected Material[] m_mat = new Material[1];

        /// <summary>
        /// Mid grey with zero alpha; m_colorB has the same default, so both tint endpoints are
        /// identical until one is edited.
        /// </summary>
        [SerializeField]
        protected Color m_colorA = new Color(0.5f, 0.5f, 0.5f, 0.0f);

        [SerializeField]
        protected Color m_colorB = new Color(0.5f, 0.5f, 0.5f, 0.0f);

        /// <summary>
        /// EaseInOut(0,0,1,1) maps 0 to 0 and 1 to 1 with flat tangents at both ends, so values
        /// near 0.5 change fastest.
        /// </summary>
        [SerializeField]
        protected AnimationCurve m_colorTransition = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        [SerializeField]
        protected float m_colorRandomization = 0.5f;

        [SerializeField]
        protected bool m_disableDraw = false;

        [SerializeField]
        protected int m_drawBias = 0;

        /// <summary>
        /// The near pair (0 and 0.001) and the far pair (50 and 5) are only defaults; nothing in
        /// this class keeps m_InDistance below m_OutDistance or any fade width above zero.
        /// </summary>
        [SerializeField]
        protected float m_InDistance = 0f;

        [SerializeField]
        protected float m_InFadeDistance = 0.001f;

        [SerializeField]
        protected float m_OutDistance = 50.0f;

        [SerializeField]
        protected float m_OutFadeDistance = 5.0f;

        [SerializeField]
        protected bool m_Zprime = false;

        /// <summary>
        /// Defaults to 0; the shader, draw bias and this distance form the Zprime group and are
        /// stored even while m_Zprime is false.
        /// </summary>
        [SerializeField]
        protected float m_ZprimeMaxDistance = 0f;

        [SerializeField]
        protected int m_ZprimeDrawBias = 0;
        /// <summary>
        /// Off by default, so this detail casts no shadows until the mode is changed.
        /// </summary>
        [SerializeField]
        protected ShadowCastingMode m_shadowMode = ShadowCastingMode.Off;

        [SerializeField]
        protected int m_sourceDataIndex = 0;

        [SerializeField]
        protected int m_density = 32;

        [SerializeField]
        protected float m_maxJitter = 1f;

        [SerializeField]
        protected float m_scaleRangeMin = 0.5f;

        [SerializeField]
        protected float m_scaleRangeMax = 1.5f;

        /// <summary>
        /// Same EaseInOut shape as m_colorTransition, mapping 0 to 0 and 1 to 1.
        /// </summary>
        [SerializeField]
        protected AnimationCurve m_scaleByAlpha = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        [SerializeField]
        protected float m_forwardAngleBias = 0f;

        [SerializeField]
        protected float m_randomRotationRange = 1f;

        [SerializeField]
        protected bool m_useAdvancedRotations = false;

        [SerializeField]
        protected float m_alignToUp = 0f;

        /// <summary>
        /// Serialized by its enum value; Height is the default choice.
        /// </summary>
        [SerializeField]
        protected CoreDetailObjectData.SlopeType m_slopeType = CoreDetailObjectData.SlopeType.Height;

        /// <summary>
        /// Linear(0,1,1,1) has both keys at 1, so it evaluates to 1 for every input from 0 to 1
        /// until its keys are edited.
        /// </summary>
        [SerializeField]
        protected AnimationCurve m_scaleBySlope = AnimationCurve.Linear(0f, 1f, 1f, 1f);

        [SerializeField]
        protected float m_alignForwardToSlope = 0.0f;

        [SerializeField]
        protected float m_alphaThreshold = 0.1f;

        [SerializeField]
        protected bool m_useNoise = false;

        [SerializeField]
        protected float m_noiseScale = 0.05f;

        [SerializeField]
        protected float m_noiseMaskContrast = 1f;

        [SerializeField]
        protected float m_noiseMaskOffset = 0.0f;

        [SerializeField]
        protected bool m_useHeight = false;

        /// <summary>
        /// Same flat curve at 1 as m_scaleBySlope.
        /// </summary>
        [SerializeField]
        protected AnimationCurve m_scaleByHeight = AnimationCurve.Linear(0f, 1f, 1f, 1f);

        [SerializeField]
        protected bool m_useSlope = false;

        [SerializeField]
        protected bool m_drawCPUSpawnLocations = false;

        [SerializeField]
        protected Color m_debugColor = Color.black;

        /// <summary>
        /// Zero by default; like m_debugColor and m_drawCPUSpawnLocations it belongs to the debug
        /// options.
        /// </summary>
        [SerializeField]
        protected float m_debugCellSize = 0f;
        [SerializeField]
        protected int m_subCellDivision = 8;

        /// <summary>
        /// Has no initializer, so a new asset starts with the enum's zero value.
        /// </summary>
        [SerializeField] protected CoreCommonFloraData.SourceDataType m_sourceDataType;

        [SerializeField]
        protected Shader m_ZprimeShader;

        /// <summary>
        /// Has no initializer, so every new asset starts at 0 and assets share the seed until it is
        /// set.
        /// </summary>
        [SerializeField]
        protected int m_randomSeed;


        /// <summary>
        /// Not saved with the asset: after each load it holds its initializer value of 1, and any
        /// value set at runtime is lost on reload.
        /// </summary>
        [System.NonSerialized]
        protected float m_maxDistSQR = 1f;

        /// <summary>
        /// Serialized like the other noise options; false when the asset is created.
        /// </summary>
        [SerializeField]
        protected bool m_invertNoise;

        /// <summary>
        /// Every property from here on reads or writes exactly one backing field, so setting a
        /// property is the same as editing that field in the inspector.
        /// </summary>
        public float DebugCellSize
        {
            get
            {
                return this.m_debugCellSize;
            }
            set
            {
                this.m_debugCellSize = value;
            }
        }

        public float RandomRotationRange
        {
            get
            {
                return this.m_randomRotationRange;
            }
            set
            {
                this.m_randomRotationRange = value;
            }
        }

        public float InFadeDistance
        {
            get
            {
                return this.m_InFadeDistance;
            }
            set
            {
                this.m_InFadeDistance = value;
            }
        }

        /// <summary>
        /// Returns the stored array itself, so changing an element through this reference changes
        /// the asset's materials; the setter keeps the caller's array rather than a copy.
        /// </summary>
        public Material[] Mat
        {
            get
            {
                return this.m_mat;
            }
            set
            {
                this.m_mat = value;
            }
        }

        public float NoiseScale
        {
            get
            {
                return this.m_noiseScale;
            }
            set
            {
                this.m_noiseScale = value;
            }
        }

        public float ForwardAngleBias
        {
            get
            {
                return this.m_forwardAngleBias;
            }
            set
            {
                this.m_forwardAngleBias = value;
            }
        }

        public bool InvertNoise
        {
            get
            {
                return this.m_invertNoise;
            }
            set
            {
                this.m_invertNoise = value;
            }
        }

        public bool Zprime
        {
            get
            {
                return this.m_Zprime;
            }
            set
            {
                this.m_Zprime = value;
            }
        }

        public bool UseNoise
        {
            get
            {
                return this.m_useNoise;
            }
            set
            {
                this.m_useNoise = value;
            }
        }

        public float InDistance
        {
            get
            {
                return this.m_InDistance;
            }
            set
            {
                this.m_InDistance = value;
            }
        }

        public float NoiseMaskContrast
        {
            get
            {
                return this.m_noiseMaskContrast;
            }
            set
            {
                this.m_noiseMaskContrast = value;
            }
        }

        public float ZprimeMaxDistance
        {
            get
            {
                return this.m_ZprimeMaxDistance;
            }
            set
            {
                this.m_ZprimeMaxDistance = value;
            }
        }

        public int ZprimeDrawBias
        {
            get
            {
                return this.m_ZprimeDrawBias;
            }
            set
            {
                this.m_ZprimeDrawBias = value;
            }
        }

        public Shader ZprimeShader
        {
            get
            {
                return this.m_ZprimeShader;
            }
            set
            {
                this.m_ZprimeShader = value;
            }
        }

        /// <summary>
        /// Stored without comparison to ScaleRangeMin, so the asset can hold a maximum below its
        /// minimum.
        /// </summary>
        public float ScaleRangeMax
        {
            get
            {
                return this.m_scaleRangeMax;
            }
            set
            {
                this.m_scaleRangeMax = value;
            }
        }

        public int SourceDataIndex
        {
            get
            {
                return this.m_sourceDataIndex;
            }
            set
            {
                this.m_sourceDataIndex = value;
            }
        }

        public bool UseAdvancedRotations
        {
            get
            {
                return this.m_useAdvancedRotations;
            }
            set
            {
                this.m_useAdvancedRotations = value;
            }
        }

        public Color ColorA
        {
            get
            {
                return this.m_colorA;
            }
            set
            {
                this.m_colorA = value;
            }
        }

        public float MaxJitter
        {
            get
            {
                return this.m_maxJitter;
            }
            set
            {
                this.m_maxJitter = value;
            }
        }

        /// <summary>
        /// Can be null, for example on a new asset before a mesh is assigned.
        /// </summary>
        public Mesh Mesh
        {
            get
            {
                return this.m_mesh;
            }
            set
            {
                this.m_mesh = value;
            }
        }

        public float NoiseMaskOffset
        {
            get
            {
                return this.m_noiseMaskOffset;
            }
            set
            {
                this.m_noiseMaskOffset = value;
            }
        }

        public bool DrawCPUSpawnLocations
        {
            get
            {
                return this.m_drawCPUSpawnLocations;
            }
            set
            {
                this.m_drawCPUSpawnLocations = value;
            }
        }

        public bool UseSlope
        {
            get
            {
                return this.m_useSlope;
            }
            set
            {
                this.m_useSlope = value;
            }
        }

        public float AlignToUp
        {
            get
            {
                return this.m_alignToUp;
            }
            set
            {
                this.m_alignToUp = value;
            }
        }

        public bool UseHeight
        {
            get
            {
                return this.m_useHeight;
            }
            set
            {
                this.m_useHeight = value;
            }
        }

        /// <summary>
        /// The only property backed by a non-serialized field, so values written here last only
        /// until the asset is reloaded.
        /// </summary>
        public float MaxDistSQR
        {
            get
            {
                return this.m_maxDistSQR;
            }
            set
            {
                this.m_maxDistSQR = value;
            }
        }

        public float OutFadeDistance
        {
            get
            {
                return this.m_OutFadeDistance;
            }
            set
            {
                this.m_OutFadeDistance = value;
            }
        }

        public CoreDetailObjectData.SlopeType SlopeType
        {
            get
            {
                return this.m_slopeType;
            }
            set
            {
                this.m_slopeType = value;
            }
        }

        /// <summary>
        /// Stored as given; zero or negative values are not rejected.
        /// </summary>
        public int Density
        {
            get
            {
                return this.m_density;
            }
            set
            {
                this.m_density = value;
            }
        }

        public bool DisableDraw
        {
            get
            {
                return this.m_disableDraw;
            }
            set
            {
                this.m_disableDraw = value;
            }
        }

        /// <summary>
        /// Returns the stored AnimationCurve instance, so editing its keys through this reference
        /// changes the curve held by the asset.
        /// </summary>
        public AnimationCurve ColorTransition
        {
            get
            {
                return this.m_colorTransition;
            }
            set
            {
                this.m_colorTransition = value;
            }
        }

        public int DrawBias
        {
            get
            {
                return this.m_drawBias;
            }
            set
            {
                this.m_drawBias = value;
            }
        }

        public float OutDistance
        {
            get
            {
                return this.m_OutDistance;
            }
            set
            {
                this.m_OutDistance = value;
            }
        }

        public float AlignForwardToSlope
        {
            get
            {
                return this.m_alignForwardToSlope;
            }
            set
            {
                this.m_alignForwardToSlope = value;
            }
        }

        /// <summary>
        /// Returns the stored curve object, so key edits made through it change the asset's curve,
        /// as with the other curve properties.
        /// </summary>
        public AnimationCurve ScaleByHeight
        {
            get
            {
                return this.m_scaleByHeight;
            }
            set
            {
                this.m_scaleByHeight = value;
            }
        }

        public float ScaleRangeMin
        {
            get
            {
                return this.m_scaleRangeMin;
            }
            set
            {
                this.m_scaleRangeMin = value;
            }
        }

        /// <summary>
        /// Name accepts null or empty strings; it does not restore the "Un Named" default.
        /// </summary>
        public string Name
        {
            get
            {
                return this.m_name;
            }
            set
            {
                this.m_name = value;
            }
        }

        /// <summary>
        /// Returns the serialized seed exactly as stored; nothing here derives or randomizes it.
        /// </summary>
        public int RandomSeed
        {
            get
            {
                return this.m_randomSeed;
            }
            set
            {
                this.m_randomSeed = value;
            }
        }

        public Color DebugColor
        {
            get
            {
                return this.m_debugColor;
            }
            set
            {
                this.m_debugColor = value;
            }
        }

        /// <summary>
        /// Returns the enum value as stored, which is the zero value on assets where it was never
        /// set.
        /// </summary>
        public CoreCommonFloraData.SourceDataType SourceDataType
        {
            get
            {
                return this.m_sourceDataType;
            }
            set
            {
                this.m_sourceDataType = value;
            }
        }

        /// <summary>
        /// Stored as given, so a value of 0 or below is kept like any other.
        /// </summary>
        public int SubCellDivision
        {
            get
            {
                return this.m_subCellDivision;
            }
            set
            {
                this.m_subCellDivision = value;
            }
        }

        public float AlphaThreshold
        {
            get
            {
                return this.m_alphaThreshold;
            }
            set
            {
                this.m_alphaThreshold = value;
            }
        }

        public AnimationCurve ScaleBySlope
        {
            get
            {
                return this.m_scaleBySlope;
            }
            set
            {
                this.m_scaleBySlope = value;
            }
        }

        /// <summary>
        /// Returns the same shared curve instance as m_scaleByAlpha.
        /// </summary>
        public AnimationCurve ScaleByAlpha
        {
            get
            {
                return this.m_scaleByAlpha;
            }
            set
            {
                this.m_scaleByAlpha = value;
            }
        }

        public float ColorRandomization
        {
            get
            {
                return this.m_colorRandomization;
            }
            set
            {
                this.m_colorRandomization = value;
            }
        }

        /// <summary>
        /// Written as UnityEngine.Color, the same type as ColorA; a struct, so the getter returns a
        /// copy and changing that copy leaves the asset unchanged until it is assigned back.
        /// </summary>
        public UnityEngine.Color ColorB
        {
            get
            {
                return this.m_colorB;
            }
            set
            {
                this.m_colorB = value;
            }
        }

        /// <summary>
        /// Takes any ShadowCastingMode value; the field defaults to Off.
        /// </summary>
        public ShadowCastingMode ShadowMode
        {
            get
            {
                return this.m_shadowMode;
            }
            set
            {
                this.m_shadowMode = value;
            }
        }
     }
}
