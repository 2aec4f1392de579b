namespace MLib
{
    public enum STATUS_TYPE
    {
        IDLE,
        PROCESSING,
        SUCCESS,
        FAILED
    }

    public class ResultData<T>
    {
        public T Result;
        public string Error;

        public ResultData() { }

        public ResultData(T result, string error)
        {
            Result = result;
            Error = error;
        }
    }

    /// <summary>
    /// A result with a second value, such as a page of a list and the cursor of the next one.
    /// </summary>
    public class ResultData<T1, T2>
    {
        public T1 Result;
        public T2 Result2;
        public string Error;

        public ResultData(T1 result, T2 result2, string error)
        {
            Result = result;
            Result2 = result2;
            Error = error;
        }
    }
}
