/*
 * Verifies a feature set against a template by calling a native matching engine through P/Invoke.
 * The static constructor initializes the engine once and reads its default security level into
 * DefaultFAR. Each Verify call opens a fresh native context wrapped in a SafeHandle, sets the
 * requested false-accept rate, runs the match, and closes the context when the using block ends.
 * FAR values are held as ints scaled so that int.MaxValue stands for probability one, and two
 * helpers convert between that scale and doubles.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace DPFP.Verification
{
	public class Verification
	{
		public const int ProbabilityNotSet = -1;
	    /// <summary>
	    /// Top of the int FAR scale; for example, a probability of 0.5 becomes (int)(0.5 *
	    /// 2147483647) = 1073741823.
	    /// </summary>
	    private const int probability_one = int.MaxValue;

        class McContext : SafeHandle
        {
            public McContext()
                : base(IntPtr.Zero, true)
            {
                // If native creation throws, the handle is left at zero, so construction still
                // succeeds but yields an invalid wrapper.
                try
                {
                    handle = Verification.MC_createContext();
                }
                catch(Exception)
                {
                    handle = IntPtr.Zero;
                }
            }
            
            // 0 is an Invalid Handle
            public override bool IsInvalid
            {
                get { return handle == IntPtr.Zero; }
            }

            protected override bool ReleaseHandle()
            {
                try
                {
                    // A zero handle from a failed creation is released without calling into the
                    // engine.
                    if(!IsInvalid)
                    {
                        MC_closeContext(handle);
                    }
                    return true;
                }
                catch(Exception)
                {
                    // Returning false reports the failed release to the runtime instead of
                    // throwing from the finalizer path.
                    return false;
                }
            }
        }

        public class Result
        {
			private int _FARAchieved;
            private bool _Verified;

            public Result()
            { }

			/// <summary>
			/// The engine's double probability is stored on the int scale through
			/// GetIntFARfromDouble.
			/// </summary>
			internal Result(bool verified, Double achievedFar )
			{
				_Verified = verified;
				_FARAchieved = GetIntFARfromDouble(achievedFar );
			}


            public int FARAchieved
            {
                get { return _FARAchieved; }
                set { _FARAchieved = value; }
            }

            public bool Verified
            {
                get { return _Verified; }
                set { _Verified = value; }
            }
        }

		/// <summary>
		/// With PreserveSig false, a failing HRESULT from the engine surfaces as a managed
		/// exception.
		/// </summary>
		[DllImport("dpHMatch.dll", CharSet = CharSet.Auto, PreserveSig = false)]
		internal static extern void MC_init();
		[DllImport("dpHMatch.dll", CharSet = CharSet.Auto, PreserveSig = false)]
		internal static extern void MC_terminate();

		[DllImport("dpHMatch.dll", CharSet = CharSet.Auto, PreserveSig = false)]
        private static extern IntPtr MC_createContext();
		[DllImport("dpHMatch.dll", CharSet = CharSet.Auto, PreserveSig = false)]
        private static extern void   MC_closeContext(
            IntPtr fxContext);

		[DllImport("dpHMatch.dll", CharSet = CharSet.Auto, PreserveSig = false)]
        private static extern void MC_getFeaturesLen(
            FT_FTR_TYPE featureSetPurpose,
			int algorithm,
			out int recommendedTemplateSize,
			out int minimumTemplateSize);

		[DllImport("dpHMatch.dll", CharSet = CharSet.Auto, PreserveSig = false)]
        private static extern double MC_getSecurityLevel(
            SafeHandle mcContext);
        [DllImport("dpHMatch.dll", CharSet = CharSet.Auto, PreserveSig = false)]
        private static extern void MC_setSecurityLevel(
            SafeHandle mcContext,
            double targetFar
            );

		[DllImport("dpHMatch.dll", CharSet = CharSet.Auto, PreserveSig = false)]
        private static extern bool MC_verifyFeaturesEx(
            SafeHandle mcContext,
            int templateSize,
			[In] byte[] templatePt,
            int featureSetSize,
			[In] byte[] featureSet,
            int reserved0,
            IntPtr reserved1,
            IntPtr reserved2,
            IntPtr reserved3,
			out double achievedFar
            );


        public static Result Verify(FeatureSet FeatureSet, Template Template)
        {
			return Verify(FeatureSet, Template,ProbabilityNotSet );
        }
		public static Result Verify( FeatureSet FeatureSet, Template Template, int FARRequested )
		{
			using (McContext McContext = new McContext())
			{
				// The engine's security level is 100 times the probability; the static constructor
				// divides by 100 when reading it back. A ProbabilityNotSet request falls back to
				// DefaultFAR.
				MC_setSecurityLevel(McContext, GetDoubleFarfromInt(FARRequested)*100);
				double achievedFar;
				// The engine reports achievedFar as a probability. Result converts it to
				// the int scale.
				bool verified = MC_verifyFeaturesEx( McContext, Template.Bytes.Length, Template.Bytes, FeatureSet.Bytes.Length, FeatureSet.Bytes, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, out achievedFar );
				return new Result(verified,achievedFar);
			}
		}


        static Verification()
        {
            // The engine must be initialized before any context is created, including the one
            // opened just below.
            MC_init();

            using (McContext McContext = new McContext())
            {
				// Dividing by 100 undoes the scaling applied when the level is set in Verify.
				DefaultFAR = GetIntFARfromDouble( MC_getSecurityLevel(McContext )/100 );
            }
        }

		static int GetIntFARfromDouble( double Far )
		{
			int iFar = (int)(Far * probability_one);
			// Negative results are clamped to zero, so -0.1 yields 0 rather than a negative FAR.
			if( iFar < 0 ) iFar = 0;
			return iFar;
		}
		static double GetDoubleFarfromInt( int Far  )
		{
            // The -1 sentinel is replaced by the engine default read at startup.
            if(Far == ProbabilityNotSet)
                return DefaultFAR / (double)probability_one;
            return (Far / (double)probability_one);
		}

        /// <summary>
        /// The static constructor runs before any instance exists, so this initializer sees the
        /// engine default.
        /// </summary>
        int _FARRequested = DefaultFAR;
        private static int DefaultFAR;

        public Verification()
        {
        }

        public Verification(int FARRequested) : this()
        {
            this._FARRequested = FARRequested;
        }

        /// <summary>
        /// The ref argument is replaced with a new Result object, not filled in place.
        /// </summary>
        public void Verify(FeatureSet FeatureSet, Template Template, ref Result Result )
        {
			Result = Verify(FeatureSet, Template, _FARRequested );
        }


        public int FARRequested
        {
            get { return _FARRequested; }
            set { _FARRequested = value; }
        }
    }
    /// <summary>
    /// Purpose codes passed to MC_getFeaturesLen when querying feature sizes.
    /// </summary>
    enum FT_FTR_TYPE
    {
        FT_PRE_REG_FTR = 0,	/* used to create pre-registration templates */
        FT_REG_FTR	= 1,		/* used to create registration templates */
        FT_VER_FTR  = 2			/* used to create verification features */
    }
}
