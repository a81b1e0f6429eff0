/*
 * Lists five return-key kinds: Go, Next, Done, Send and Search.
 */
namespace ZalnoTec.Class
{
    public enum ReturnType2
    {
        Go,
        Next,
        Done,
        Send,
        Search
    }
}
