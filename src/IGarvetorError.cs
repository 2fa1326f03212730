/*
 * Defines an internal callback contract for receiving integer error codes.
 */
namespace GARVETOR
{
    internal interface IGarvetorError
    {
        void onError(int errCode);
    }
}
