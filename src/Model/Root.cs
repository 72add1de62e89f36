/*
 * Shapes a JSON reply for Newtonsoft.Json, in which Root wraps one CodeResult carrying a success
 * flag, messages, balance text and awarded points.
 */
using Newtonsoft.Json;

namespace ContractorRewards.Model
{
    public class CodeResult
    {
        /// <summary>
        /// Tells Newtonsoft to build instances with this empty constructor and then set properties
        /// by name.
        /// </summary>
        [JsonConstructor]
        public CodeResult() { }
        public string errorMessage { get; set; }
        public string paxBalanceMessage { get; set; }
        public string paxBalance { get; set; }
        public int pointsAwarded { get; set; }
        public bool result { get; set; }
        public string successMessage { get; set; }
    }

    public class Root
    {
        [JsonConstructor]
        public Root() { }
        public CodeResult codeResult { get; set; }
    }
}
