/*
 * Loads a template and a feature set from the files named by the first two arguments, verifies one
 * against the other at an optional requested FAR, and prints the result.
 */
using System;
using System.IO;
using DPFP;
using DPFP.Verification;

namespace Example
{
    class Program
    {
        // Usage: TEMPLATE FEATURESET [FAR]
        static void Main(string[] args)
        {
            Template template = new Template();
            template.Bytes = File.ReadAllBytes(args[0]);
            FeatureSet featureSet = new FeatureSet();
            featureSet.Bytes = File.ReadAllBytes(args[1]);

            // A third argument, read with int.Parse, sets the requested FAR, and a non-integer
            // value throws FormatException.
            Verification verification = args.Length > 2
                ? new Verification(int.Parse(args[2]))
                : new Verification();
            Verification.Result result = new Verification.Result();
            verification.Verify(featureSet, template, ref result);

            Console.WriteLine("Verified: {0}, FARAchieved: {1}, FARRequested: {2}",
                result.Verified, result.FARAchieved, verification.FARRequested);
        }
    }
}
