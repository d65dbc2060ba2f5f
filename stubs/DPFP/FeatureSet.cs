// Stand-in for the DigitalPersona fingerprint SDK (a device's library): a scanned feature set, kept as its bytes.
namespace DPFP
{
    public class FeatureSet
    {
        internal byte[] Bytes { get; private set; }

        public void DeSerialize(byte[] data)
        {
            Bytes = data;
        }
    }
}
