/*
 * Messenger payload saying acquisition start-up is under way (true) or done (false).
 */
namespace ZenveRen.Events
{
    public class LoadingMessage
    {
        public bool IsLoading { get; set; }
    }

}
