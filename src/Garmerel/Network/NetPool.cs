/*
 * Keeps a queue of reusable NetPacket objects behind a static instance that Awake sets, so
 * Instance is null until Awake runs. The queue is locked so several threads can share it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garmerel.Network
{
   public sealed class NetPool : MonoBehaviour
   {
      private readonly Queue<NetPacket> _pool = new Queue<NetPacket>();
      static NetPool _instance;

      private NetPool()
      {}

      public static NetPool Instance
      {
         get { return _instance; }
      }

      public int Size
      {
         get { return this._pool.Count; }
      }

      void Awake()
      {
         DontDestroyOnLoad(this);
         _instance = this;
      }

      /// <summary>
      /// Adds poolSize new packets; repeated calls add more rather than resizing the pool.
      /// </summary>
      public void Create(int poolSize)
      {
         for (int i = 0; i < poolSize; i++)
         {
            lock (this._pool)
            {
               this._pool.Enqueue(new NetPacket());
            }
         }
      }

      /// <summary>
      /// Use to create a package
      /// </summary>
      public NetPacket CreatePacket()
      {
         lock (this._pool)
         {
            if (this._pool.Count > 0)
               return this._pool.Dequeue();
         }

         // An empty pool falls back to a new packet, so callers always get one.
         return new NetPacket();
      }

      /// <summary>
      /// Use to return the packet back to the pool
      /// </summary>
      /// <param name="packet">The package to be returned</param>
      public void ReleasePacket(NetPacket packet)
      {
         lock (this._pool)
         {
            // Length is reset to 0 before reuse. Id keeps its value until
            // NetConnection.CreatePacket sets it again.
            packet.Length = 0;
            this._pool.Enqueue(packet);
         }
      }
   }
}
