/*
 * Runs a socket connection whose work happens in async callbacks. Results reach listeners through
 * a static queue of actions, which InvokeEvents drains on the thread that calls it. Connect
 * resolves the host and opens a TCP stream or datagram socket, and then receives keep filling one
 * buffer. Read cuts that buffer into packets using ReadHeader and passes each to OnPacket.
 * Subclasses frame the stream by overriding ReadHeader, WriteHeader, CreatePacket and Setup; by
 * default there is no header and the buffered bytes form one packet.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Garmerel.Network
{
   public class NetConnection
   {
      public delegate void OnConnectDelegate();
      public delegate void OnDisconnectDelegate();
      public delegate void OnErrorDelegate(Exception exception);
      public delegate void OnPacketDelegate(NetPacket packet);

      public event OnConnectDelegate OnConnect;
      public event OnDisconnectDelegate OnDisconnect;
      public event OnPacketDelegate OnPacket;
      public event OnErrorDelegate OnError;

      /// <summary>
      /// The queue is static, so every connection shares it and any connection's InvokeEvents runs
      /// all queued events.
      /// </summary>
      protected static Queue<Action> _events = new Queue<Action>();

      /// <summary>
      /// Initial size of the read buffer. Each receive asks only for the room past the buffer's
      /// current Length.
      /// </summary>
      protected const int RECEIVE_BUFFER_SIZE = 65536;

      protected string           host;
      protected int              port;
      protected Socket           socket;
      protected IPAddress        address;
      protected ProtocolType     protocol;
      protected NetBuffer        readBuffer;
      protected NetBuffer        sendBuffer;
      /// <summary>
      /// Length of the packet whose header has been read. While packetHeader is set, it survives
      /// across receives until the packet's bytes have arrived.
      /// </summary>
      protected int              packetLength;
      protected bool             packetHeader;
      /// <summary>
      /// Id for the next received packet, counting from 0 after each Reset.
      /// </summary>
      protected uint             packetId;


      public NetConnection(ProtocolType type)
      {
         this.protocol = type;
         this.readBuffer = new NetBuffer(RECEIVE_BUFFER_SIZE);
         this.sendBuffer = new NetBuffer(256);
      }

      /// <param name="host">Host name or IP</param>
      /// <param name="port">Port for connecting</param>
      public void Connect(string host, int port)
      {
         // Any open socket is closed and the read state cleared before the new host is looked up.
         this.Reset();
         this.host = host;
         this.port = port;

         try
         {
            // Name resolution runs asynchronously and continues in GetHostCallback. Only errors
            // thrown while starting it are caught here.
            Dns.BeginGetHostEntry(host, new AsyncCallback(GetHostCallback), null);
         }
         catch (Exception exception)
         {
            AddError(exception);
         }
      }

      /// <summary>
      /// Use to close the connection
      /// </summary>
      public void Disconnect()
      {
         try
         {
            // The socket is closed first. OnDisconnect is only queued here and runs at the next
            // InvokeEvents.
            this.Reset();
            AddDisconnect();
         }
         catch (Exception exception)
         {
            AddError(exception);
         }
      }

      /// <summary>
      /// Use to send content to the server
      /// </summary>
      /// <param name="packet">The package to send</param>
      public void Send(NetPacket packet)
      {
         // When no socket is connected, the send is skipped silently and nothing is queued.
         if (this.socket == null || !this.socket.Connected)
            return;

         try
         {
            lock (sendBuffer)
            {
               // A new buffer for each send leaves the array handed to an earlier, still pending
               // BeginSend untouched. It keeps the connection's byte order.
               this.sendBuffer = new NetBuffer(256) { LittleEndian = LittleEndian };

               this.WriteHeader(packet);
               this.sendBuffer.WriteBytes(packet.Data, 0, packet.Length);

               this.socket.BeginSend(this.sendBuffer.Data, 0, this.sendBuffer.Length, 0, new AsyncCallback(this.SendCallback), null);
            }
         }
         catch (Exception exception)
         {
            AddError(exception);
         }
      }

      public void InvokeEvents()
      {
         // Handlers run on the thread that calls this method, not on the socket callback threads.
         while (_events.Count > 0)
         {
            lock (_events)
            {
               _events.Dequeue().Invoke();
            }
         }
      }

      protected void AddError(Exception exception)
      {
         // If there is no subscriber when the event is added, the event is dropped rather than
         // held for later subscribers; the other Add methods work the same way.
         if (this.OnError == null)
            return;

         lock (_events)
         {
            _events.Enqueue(() =>
            {
               this.OnError(exception);
            });
         }
      }

      protected void AddPacket(NetPacket packet)
      {
         if (this.OnPacket == null)
            return;

         lock (_events)
         {
            _events.Enqueue(() =>
            {
               this.OnPacket(packet);
            });
         }
      }

      protected void AddConnect()
      {
         if (this.OnConnect == null)
            return;

         lock (_events)
         {
            _events.Enqueue(() =>
            {
               this.OnConnect();
            });
         }
      }

      protected void AddDisconnect()
      {
         if (this.OnDisconnect == null)
            return;

         lock (_events)
         {
            _events.Enqueue(() =>
            {
               this.OnDisconnect();
            });
         }
      }

      private void GetHostCallback(IAsyncResult result)
      {
         try
         {
            // Only the first resolved address is tried.
            this.address = Dns.EndGetHostEntry(result).AddressList[0];
            this.BeginConnect();
         }
         catch (Exception exception)
         {
            AddError(exception);
         }
      }

      private void BeginConnect()
      {
         // Reset closes any socket from an earlier attempt before a new one is made.
         this.Reset();
         // TCP gets a stream socket; every other protocol gets a datagram socket.
         this.socket = new Socket(this.address.AddressFamily, this.protocol == ProtocolType.Tcp ? SocketType.Stream : SocketType.Dgram, this.protocol);

         // Setup runs after the socket exists and before connecting, so subclasses can configure
         // it.
         this.Setup();

         this.socket.BeginConnect(this.address, this.port, new AsyncCallback(ConnectCallback), null);
      }

      private void ConnectCallback(IAsyncResult asyncResult)
      {
         try
         {
            this.socket.EndConnect(asyncResult);
            this.AddConnect();
            // Receiving starts only after OnConnect is queued, so the connect event comes before
            // any packet event.
            this.Receive();
         }
         catch (Exception exception)
         {
            AddError(exception);
         }
      }

      private void Receive()
      {
         // If the socket is gone or no longer connected, the receive loop ends through Disconnect.
         if (this.socket == null || !this.socket.Connected)
         {
            this.Disconnect();
            return;
         }

         try
         {
            // New bytes land after those already buffered, so a partial packet from the last
            // receive is kept and extended.
            this.socket.BeginReceive(this.readBuffer.Data, this.readBuffer.Length, this.readBuffer.Capacity - this.readBuffer.Length, 0, new AsyncCallback(this.ReceiveCallback), null);
         }
         catch (Exception exception)
         {
            this.AddError(exception);
         }
      }

      private void ReceiveCallback(IAsyncResult asyncResult)
      {
         if (this.socket == null || !this.socket.Connected)
            return;

         try
         {
            int length = this.socket.EndReceive(asyncResult);

            // A read of 0 bytes means the peer closed the connection.
            if (length <= 0)
            {
               this.Disconnect();
               return;
            }

            this.readBuffer.Length += length;
            this.Read(asyncResult);
         }
         catch (Exception exception)
         {
            this.AddError(exception);
         }

         // The next receive is posted even after a parsing error, which keeps the loop alive.
         this.Receive();
      }

      private void Read(IAsyncResult asyncResult)
      {
         while (true)
         {
            // The header is read once per packet. packetHeader stops a later pass from reading it
            // again while the body is still arriving.
            if (!this.packetHeader)
            {
               int position = this.readBuffer.Position;

               try
               {
                  this.packetLength = this.ReadHeader();
                  this.packetHeader = true;
               }
               catch(Exception e)
               {
                  Debug.Log(e);

                  // A failing ReadHeader is taken to mean there are too few bytes. The position is
                  // restored, and parsing waits for the next receive.
                  this.readBuffer.Position = position;
                  break;
               }
            }

            // If too few body bytes have arrived, parsing stops and keeps the header state for the
            // next receive.
            if (this.packetLength > this.readBuffer.Length - this.readBuffer.Position)
               break;

            NetPacket packet = this.CreatePacket();
            
            // A zero-length packet is still delivered, empty.
            if (this.packetLength > 0)
            {
               packet.WriteBytes(this.readBuffer.Data, this.readBuffer.Position, this.packetLength);
               // The packet is rewound so its consumer reads it from the start.
               packet.Position = 0;

               this.readBuffer.Position+= this.packetLength;
            }

            this.AddPacket(packet);

            if (this.readBuffer.Position < this.readBuffer.Length)
            {
               // Leftover bytes move to the front of the buffer. For example, with Length 10 and
               // Position 6, the 4 unread bytes are read back to the array start, Length becomes
               // 4, Position becomes 0, and the loop parses them.
               int offset = this.readBuffer.Position;

               this.readBuffer.ReadBytes(this.readBuffer.Data, 0, this.readBuffer.Length - this.readBuffer.Position);

               this.packetHeader = false;
               this.packetLength = 0;
               this.readBuffer.Length-= offset;
               this.readBuffer.Position = 0;
            }
            else
            {
               // Everything was consumed, so the buffer is emptied and the loop waits for more
               // data.
               this.packetHeader = false;
               this.packetLength = 0;
               this.readBuffer.Length = 0;
               this.readBuffer.Position = 0;
               break;
            }
         }
      }

      private void SendCallback(IAsyncResult asyncResult)
      {
         try
         {
            this.socket.EndSend(asyncResult);
         }
         catch (Exception exception)
         {
            this.AddError(exception);
         }
      }

      protected virtual void Reset()
      {
         if (this.socket != null)
         {
            this.socket.Close();
            this.socket = null;
         }

         this.readBuffer.Length = 0;
         this.packetLength = 0;
         this.packetHeader = false;
         this.packetId = 0;
      }

      protected virtual int ReadHeader()
      {
         // Default framing: there is no header, and the whole buffered length is the packet
         // length.
         return this.readBuffer.Length;
      }

      protected virtual void WriteHeader(NetPacket packet)
      {
      }

      protected virtual NetPacket CreatePacket()
      {
         NetPacket packet = NetPool.Instance.CreatePacket();
         // Ids rise by one per packet and return to 0 on Reset. Each packet takes the connection's
         // byte order.
         packet.Id = this.packetId++;
         packet.LittleEndian = LittleEndian;

         return packet;
      }

      protected virtual void Setup()
      {
      }

      /// <summary>
      /// Use big-endian or little-endian for byte order
      /// </summary>
      public bool LittleEndian
      {
         get { return this.readBuffer.LittleEndian; }
         // Setting this writes both buffers, so reads and writes agree on byte order.
         set { this.readBuffer.LittleEndian = value; this.sendBuffer.LittleEndian = value; }
      }
   }
}
