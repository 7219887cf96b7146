namespace SysazoDDCPro
{
    /// <summary>
    /// Outcome of an operation: success until a step records its error.
    /// </summary>
    public class ErrorDetail
    {
        public bool bIsSuccess = true;
        public string strErrorMessage = "";
    }
}
