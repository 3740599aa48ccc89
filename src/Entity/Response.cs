namespace JackyunService.Entity
{
    /// <summary>
    /// The result of a manager's job: whether it worked, its log or error text, and its data.
    /// </summary>
    public class AsyncResponse
    {
        public bool success { get; set; }
        public string msg { get; set; } = string.Empty;
        public object entity { get; set; }

        public AsyncResponse(bool success)
        {
            this.success = success;
        }
    }

    /// <summary>
    /// The body that the production web site answers with.
    /// </summary>
    public class ResponseMessage
    {
        public bool success { get; set; }
        public string msg { get; set; }
        public object entity { get; set; }
    }
}
