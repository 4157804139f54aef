namespace Cube.Client.Connection
{
    /// <summary>
    /// 企業總匯帳號 (預設為免帳號連線; 連線層本身不讀取帳號內容)
    /// </summary>
    public class Account
    {
    }
}
