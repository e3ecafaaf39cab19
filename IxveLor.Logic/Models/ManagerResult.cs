/*
 * Wraps the outcome of an AppManager call: a success flag, an optional message and, in the generic
 * form, a Data payload. The parameterless and data-only constructors both mean success with an
 * empty message. The two-argument constructors leave Data at its default, so failures carry no
 * payload.
 */
namespace IxveLor.Logic.Models
{
    public class ManagerResult
    {
        public bool IsSucceeded { get; set; }

        public string? Message { get; set; }

        public ManagerResult(bool isSucceeded, string? message)
        {
            IsSucceeded = isSucceeded;

            Message = message;
        }

        public ManagerResult() : this(true, string.Empty)
        {
        }
    }

    public class ManagerResult<T> : ManagerResult
    {
        public T Data { get; set; }

        public ManagerResult(bool isSuccessful, string? message, T data) : base(isSuccessful, message)
        {
            Data = data;
        }

        public ManagerResult(bool isSuccessful, string? message) : base(isSuccessful, message)
        {
        }

        /// <summary>
        /// Success with data; the implicit base() sets IsSucceeded true and Message empty.
        /// </summary>
        public ManagerResult(T data)
        {
            Data = data;
        }

        public ManagerResult()
        {
        }
    }
}
