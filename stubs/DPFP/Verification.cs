// Stand-in for the DigitalPersona fingerprint SDK (a device's library): a scan verifies when its bytes equal the template's.
namespace DPFP.Verification
{
    using System.Linq;

    public class Verification
    {
        public void Verify(FeatureSet featureSet, Template template, ref Result result)
        {
            result.Verified = featureSet.Bytes != null && template.Bytes != null && featureSet.Bytes.SequenceEqual(template.Bytes);
        }

        public class Result
        {
            public bool Verified { get; set; }
        }
    }
}
