/*
 * Wraps a TaurusClient for Lua. The constructor chooses the endpoint and registers two event
 * handlers, and Lua then sets three listener functions, which the handlers call with the owning
 * LuaTable as first argument. A request sent with a Lua callback carries that function on its
 * message, and __OnNetData passes it back to the callback listener with the response. In the isGFF
 * or isDXYGFF mode the host string only supplies a port and a scheme, and LoadNet supplies the
 * address actually dialled. Destroy closes the connection and disposes every Lua reference held
 * here.
 */
using System;
using System.Collections.Concurrent;
using LuaInterface;
using taurus.client;
using UnityEngine;

namespace taurus.unity
{
    public class LuaNetClient
    {
        private const string PARAM_MSG          = "msg";
        private const string PARAM_CODE         = "code";

        private LuaFunction _eventFunc;
        private LuaFunction _connectFunc;
        private LuaFunction _callbackFunc;
        private LuaTable    _obj;

        private TaurusClient _netClient;

        public LuaNetClient(string host, string game, LuaTable obj, int protocol = 0)
        {
            Debug.Log("神奇的服务器地址：" + host + "==" + game + "==" + (ConnectionProtocol)protocol);

            if (VerCheck.Instance.isGFF || VerCheck.Instance.isDXYGFF)
            {
                var port = LoadNetP(host);
                // Without a parsable port, or with no relay address, the constructor returns with
                // _netClient null, and any later call except ClearResponse and Destroy will throw.
                if (port == 0)
                    return;
                var secConn = LoadNet(port);

                if (secConn.ip == null)
                    return;


                // isHttp was set by LoadNetP from the original host, so the rebuilt host keeps
                // that form, with the address and port taken from secConn.
                if (isHttp)
                {
                    host = "http://" + secConn.ip + ":" + secConn.port + "/";
                }
                else
                {
                    host = secConn.ip + ":" + secConn.port;
                }


                _netClient = new TaurusClient(host, game, (ConnectionProtocol) protocol);
                _obj = obj;
                _netClient.addEventListener("onevent", __OnEvent);
                _netClient.addEventListener("connect", __OnConnect);
            }
            else
            {
                _netClient = new TaurusClient(host, game, (ConnectionProtocol)protocol);
                _obj = obj;
                _netClient.addEventListener("onevent", __OnEvent);
                _netClient.addEventListener("connect", __OnConnect);
            }
        }

        public void Connect()
        {
            _netClient.connect();
        }

        public void Send(string cmd, string data, LuaFunction callback)
        {
            if (callback == null)
            {
                _netClient.sendText(cmd, data, null);
                return;
            }

            // With a callback, __OnNetData is registered as the response handler, and the Lua
            // function is stored in the message's data field so it returns with the response.
            // Without a callback, no response handler is registered.
            Message msg = _netClient.sendText(cmd, data, __OnNetData);
            msg.data = callback;
        }

        public void SetCallBackListener(LuaFunction func)
        {
            _callbackFunc = func;
        }

        public void SetNetEventListener(LuaFunction func)
        {
            _eventFunc = func;
        }

        public void SetNetConnectListener(LuaFunction func)
        {
            _connectFunc = func;
        }

        void __OnNetData(MessageResponse msg)
        {
            if (_callbackFunc == null)
            {
                return;
            }

            // Responses whose message carries no Lua function are dropped, so only Send calls that
            // were given a callback reach the listener.
            if (msg.messageData.data == null)
            {
                return;
            }

            LuaFunction callback = msg.messageData.data as LuaFunction;

            // Lua receives, in order: the owner table, the command, the return code, the text
            // payload and the per-request callback.
            _callbackFunc.BeginPCall();
            _callbackFunc.Push(_obj);
            _callbackFunc.Push(msg.messageData.command);
            _callbackFunc.Push(msg.returnCode);
            _callbackFunc.Push(msg.messageData.textParam);
            _callbackFunc.Push(callback);
            _callbackFunc.PCall();

            //释放回收lua对象
            if (_callbackFunc == null)
            {
                return;
            }
            // The field is checked again because the Lua code run by PCall may call Destroy, which
            // disposes the listener and nulls it. EndPCall is skipped in that case.
            _callbackFunc.EndPCall();
        }

        void __OnEvent(taurus.client.Event evt)
        {
            if (_eventFunc == null)
            {
                return;
            }

            // The event's msg parameter is cast to Message, and its command and text payload
            // follow the owner table.
            Message msg = (Message)evt.getParameter(PARAM_MSG);

            _eventFunc.BeginPCall();
            _eventFunc.Push(_obj);
            _eventFunc.Push(msg.command);
            _eventFunc.Push(msg.textParam);
            _eventFunc.PCall();

            //释放回收lua对象
            if (_eventFunc == null)
            {
                return;
            }
            // Same re-check as in __OnNetData: a Destroy from inside the handler leaves the field
            // null.
            _eventFunc.EndPCall();
        }

        void __OnConnect(taurus.client.Event evt)
        {
            if (_connectFunc == null)
            {
                return;
            }

            // The connect code reaches Lua as its integer value.
            SocketCode code = (SocketCode)evt.getParameter(PARAM_CODE);

            _connectFunc.BeginPCall();
            _connectFunc.Push(_obj);
            _connectFunc.Push((int)code);
            _connectFunc.PCall();

            //释放回收lua对象
            if (_connectFunc == null)
            {
                return;
            }
            _connectFunc.EndPCall();
        }

        public void ClearResponse()
        {
            if (_netClient == null)
                return;
            _netClient.clearResponse();
        }

        public void Destroy()
        {
            // The connection is closed through NetManager by its id. Each Lua reference is then
            // disposed and nulled, so any handler that fires afterwards returns early.
            if (_netClient != null)
                taurus.client.NetManager.killConnection(_netClient.getId());

            if (_callbackFunc != null)
            {
                _callbackFunc.Dispose();
            }
            _callbackFunc = null;

            if (_connectFunc != null)
            {
                _connectFunc.Dispose();
            }
            _connectFunc = null;

            if (_eventFunc != null)
            {
                _eventFunc.Dispose();
            }
            _eventFunc = null;

            if (_obj != null)
            {
                _obj.Dispose();
            }
            _obj = null;
        }

        /// <summary>
        /// Session, AveragePingTime and IsConnected go straight to the client, and they throw if
        /// the constructor returned without creating one.
        /// </summary>
        public string Session
        {
            get
            {
                return _netClient.getSession();
            }

            set
            {
                _netClient.setSession(value);
            }
        }

        public int AveragePingTime
        {
            get { return _netClient.getAveragePingTime(); }
        }


        public bool IsConnected
        {
            get { return _netClient.isConnected(); }
        }

        bool isHttp;

        private int LoadNetP(string host)
        {//返回端口
            isHttp = false;
            if (!String.IsNullOrEmpty(host))
            {
                string[] split = host.Split(':');

                int split_sp = split[split.Length - 1].IndexOf("/");
                string port_string = split[split.Length - 1];
                if (split_sp > 0)
                {
                    port_string = split[split.Length - 1].Substring(0, split_sp);
                }
                int port = Convert.ToInt32(port_string);
                if (split.Length > 2)
                {
                    isHttp = true;
                }
                return port;
            }
            // A null or empty host returns 0, which makes the constructor stop before creating a
            // client.
            return 0;
        }

        private  securityConnection conn1;
        /// <summary>
        /// conn1 is kept as a field and passed by reference to AppVest.getServerIPAndPort. A
        /// nonzero result is only logged, and conn1 is returned as it is. When isGFF is false, the
        /// same port on loopback is used.
        /// </summary>
        public securityConnection LoadNet(int port)
        {//返回加密原来连接层
            if (VerCheck.Instance.isGFF)
            {
                if (AppVest.getServerIPAndPort(ref conn1, "", port) != 0)
                    Debug.LogError("getServerIPAndPort failed");
            }
            else
            {
                conn1.ip = "127.0.0.1";
                conn1.port = port;
            }
            return conn1;
        }

    }
}
