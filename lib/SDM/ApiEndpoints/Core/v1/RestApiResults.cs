namespace SDM.ApiEndpoints.Core.v1
{
    /// <summary>
    /// The envelope a web API call returns its data in.
    /// </summary>
    public class RestApiResults<T>
    {
        public RestApiResults(T data)
        {
            this.Data = data;
        }

        public T Data { get; set; }
    }
}
