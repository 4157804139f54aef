/*
 * Wraps an MPSClient built on a hidden WinForms control and routes callbacks posted through
 * ICallBackChannell to that control with BeginInvoke, so they run on the thread that constructed
 * the object. Subscribe and the untimed Request forward to the client only while it reports a
 * connection and otherwise do nothing; the timed Request forwards regardless and returns the
 * client's response item.
 */
using System;
using System.Windows.Forms;
using Cube.Client.MPSNet;
using KFCLibNet;

using ElsaVia;
using static ElsaVia.Utils;

namespace MPSCLib
{
    /// <summary>
    /// 行情多线程+socket连接处理对象
    /// </summary>
    public class AxMPSC : ICallBackChannell
    {
        private MPSClient ocx = null;
        private Control m_async_channel = null;
        private Int16 m_id = 0;

        public AxMPSC(Int16 _id)
        {
            // 行情处理线程
            m_async_channel = new Control();
            // Creating the control here ties it to the constructing thread, on which DoCallBack
            // later runs delegates.
            m_async_channel.CreateControl();

            ocx = null;
            ocx = new MPSClient(m_async_channel);

            m_id = _id;
        }

        public void Dispose()
        {
            Destroy();
        }

#region 启动/终止

        public void Destroy()
        {
            Stop();
        }

        /// <summary>
        /// Disposes only the control, not the client; DoCallBack and Post must not be used
        /// afterwards because the control field is then null.
        /// </summary>
        public void Stop()
        {
            if (m_async_channel != null)
            {
                m_async_channel.Dispose();
                m_async_channel = null;
            }
        }

#endregion

        public void DoCallBack(DCall _fnctr)
        {
            m_async_channel.BeginInvoke(_fnctr);
        }

        void ICallBackChannell.Post(DCall _delegate)
        {
            DoCallBack(_delegate);
        }

        public MPSClient Ocx
        {
            get
            {
                if (object.ReferenceEquals(null, ocx))
                {
                    throw new NullReferenceException();
                }

                return ocx;
            }
        }

        public int id
        {
            get
            {
                return m_id;
            }
        }

        public void Subscribe(bool IsSubscribe, Int16 SType, string Symbol)
        {
            if (ocx.IsConnect)
            {
                // Casting Int16 to UInt16 keeps the bits, so in an unchecked context -1 becomes
                // 65535.
                ocx.Subscribe(IsSubscribe, (UInt16)SType, Symbol);
            }
        }

        public void Request(string Program, UInt32 RequestID, object InputData)
        {
            if (ocx.IsConnect)
            {		
                ocx.Request(Program, RequestID, InputData);
            }
        }

        public MPSResponseItem Request(string Program, UInt32 RequestID, object InputData, int millisecondsTimeout)
        {
             MPSResponseItem  RecvedData  = ocx.Request(Program, RequestID, InputData, millisecondsTimeout);
             
             return RecvedData;
        }
    }
    
}
