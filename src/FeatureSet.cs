/*
 * Holds a feature set's raw bytes, keeping the caller's array as given.
 */
namespace DPFP
{
    public class FeatureSet
    {
        private byte[] _Bytes;

        public byte[] Bytes
        {
            get { return _Bytes; }
            set { _Bytes = value; }
        }
    }
}
