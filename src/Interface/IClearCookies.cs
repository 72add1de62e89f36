/*
 * Declares one parameterless Clear operation for implementations to provide.
 */
namespace ContractorRewards.Interface
{
    public interface IClearCookies
    {
        void Clear();
    }
}
