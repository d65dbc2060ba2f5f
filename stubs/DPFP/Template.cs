// Stand-in for the DigitalPersona fingerprint SDK (a device's library): an enrolled template, kept as its bytes.
namespace DPFP
{
    public class Template
    {
        internal byte[] Bytes { get; private set; }

        public void DeSerialize(byte[] data)
        {
            Bytes = data;
        }
    }
}
