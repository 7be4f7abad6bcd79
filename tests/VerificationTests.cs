/*
 * Tests verification through the static overloads and the instance ref overload, using a ten-byte
 * array and a copy that differs only in its last byte.
 */
using System;
using Xunit;

namespace DPFP.Verification.Tests
{
    public class VerificationTests
    {
        static readonly byte[] Ten = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
        static readonly byte[] OneChanged = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 99 };

        static Template MakeTemplate(byte[] bytes)
        {
            return new Template { Bytes = bytes };
        }

        static FeatureSet MakeFeatureSet(byte[] bytes)
        {
            return new FeatureSet { Bytes = bytes };
        }

        [Fact]
        public void VerifyAtDefaultFar()
        {
            Verification.Result same = Verification.Verify(MakeFeatureSet(Ten), MakeTemplate(Ten));
            Assert.True(same.Verified);
            Assert.Equal(0, same.FARAchieved);

            // At the default requested FAR, which is 214748, the one-byte mismatch is rejected.
            Verification.Result differ = Verification.Verify(MakeFeatureSet(OneChanged), MakeTemplate(Ten));
            Assert.False(differ.Verified);
            Assert.Equal(214748364, differ.FARAchieved);
        }

        [Fact]
        public void VerifyAtRequestedFar()
        {
            // int.MaxValue / 5 is 429496729, and at that requested FAR the same mismatch is
            // accepted with an unchanged achieved value.
            Verification.Result result = Verification.Verify(MakeFeatureSet(OneChanged), MakeTemplate(Ten), int.MaxValue / 5);
            Assert.True(result.Verified);
            Assert.Equal(214748364, result.FARAchieved);
        }

        [Fact]
        public void InstanceStartsAtDefaultFarAndHandsBackNewResult()
        {
            Verification verification = new Verification();
            Assert.Equal(214748, verification.FARRequested);

            Verification.Result original = new Verification.Result();
            // Keeps the first reference so the test can show that Verify swaps the ref argument
            // for a new Result.
            Verification.Result result = original;
            verification.Verify(MakeFeatureSet(Ten), MakeTemplate(Ten), ref result);
            Assert.NotSame(original, result);
            Assert.True(result.Verified);
        }

        [Fact]
        public void EmptyFeatureSetThrows()
        {
            // An empty feature-set array throws ArgumentException.
            Assert.Throws<ArgumentException>(() => Verification.Verify(MakeFeatureSet(new byte[0]), MakeTemplate(Ten)));
        }
    }
}
