/*
 * Defines connection-failure exceptions: a base type that only subclasses can construct, and two
 * concrete types that fall back to a fixed default message when none is given. Catching the base
 * type covers both failures; catching a concrete type separates them.
 */
using System;

namespace Cube.Client.Connection
{
    /* --------------------------------------------------------------------- */
    ///
    /// ConnectionException
    ///
    ///  <summary>
    ///  コネクションに関する例外を表すクラス
    ///  </summary>
    ///
    /* --------------------------------------------------------------------- */
    public class ConnectionException : Exception
    {
        /// <summary>
        /// Constructors are protected, so this type is only ever raised through a subclass.
        /// </summary>
        protected ConnectionException() { }
        protected ConnectionException(string message) : base(message) { }
        protected ConnectionException(string message, Exception innerException) : base(message, innerException) { }
    }

    /* --------------------------------------------------------------------- */
    ///
    /// NotConnectException
    ///
    ///  <summary>
    ///  コネクションが確立されていない時の例外を表すクラス
    ///  </summary>
    ///
    /* --------------------------------------------------------------------- */
    public class NotConnectException : ConnectionException
    {
        /// <summary>
        /// Here the name resolves to the private constant below, so both shorter constructors use
        /// the fixed default text.
        /// </summary>
        public NotConnectException() : base(message) { }
        public NotConnectException(Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// The parameter shadows the constant, so the caller's text replaces the default.
        /// </summary>
        public NotConnectException(string message, Exception innerException) : base(message, innerException) { }

        private const string message = "連線尚未建立成功,無法提供服務";
    }

    /* --------------------------------------------------------------------- */
    ///
    /// NoServiceConnectException
    ///
    ///  <summary>
    ///  サービスクラスのコネクションを取得できない時の例外を表すクラス
    ///  </summary>
    ///
    /* --------------------------------------------------------------------- */
    public class NoServiceConnectException : ConnectionException
    {
        public NoServiceConnectException() : base(message) { }
        public NoServiceConnectException(Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// As above, the parameter overrides the default constant.
        /// </summary>
        public NoServiceConnectException(string message, Exception innerException) : base(message, innerException) { }

        private const string message = "無法取得這個服務類別的連線物件";
    }
}
