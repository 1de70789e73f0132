/*
 * Carries a pass or fail flag and a response text as one result.
 */
namespace AlgoPhy
{
    public class MbApiResponse
    {
        public bool Fail { get; set; }
        public string ResponseString { get; set; }
    }
}
