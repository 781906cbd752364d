/*
 * Holds a request's outcome; without a request, Success stays false and RequestStatus keeps its
 * default.
 */
namespace MM.Online
{
    public class ServerResponse
    {
        public bool Success;
        public RequestStatus RequestStatus;

        public ServerResponse(Request request = null)
        {
            if (request != null)
            {
                RequestStatus = request.Status;
                Success = request.IsSuccessful;
            }
        }
    }
}
