using System;
using ZensaTra.Network.RenteTia.Packets;

namespace ZensaTra.Network.RenteTia
{
    /// <summary>
    /// Joins the fragments of one read reply in index order. Fragments may arrive in any order
    /// and on any thread.
    /// </summary>
    public class ReplyAssembly : IDisposable
    {
        public enum ReplyState { Incomplete, Complete }

        private readonly object _lock = new object();
        private byte[][] _fragments;
        private int _received;

        public void AddFragment(S3NetDPBReadReplyPacket fragment)
        {
            lock (_lock)
            {
                // a reply without fragments (a slice acknowledgement) carries nothing to join
                if (fragment.NumFragments == 0) return;
                if (_fragments == null) _fragments = new byte[fragment.NumFragments][];
                if (fragment.NumFragments != _fragments.Length || fragment.FragmentIndex >= _fragments.Length) return;
                if (_fragments[fragment.FragmentIndex] != null) return;
                _fragments[fragment.FragmentIndex] = fragment.Data ?? new byte[0];
                _received++;
            }
        }

        public ReplyState State
        {
            get { return LockCompleted() ? ReplyState.Complete : ReplyState.Incomplete; }
        }

        /// <summary>
        /// Whether every fragment is in, checked under the assembly's lock.
        /// </summary>
        public bool LockCompleted()
        {
            lock (_lock)
            {
                return _fragments != null && _received == _fragments.Length;
            }
        }

        /// <summary>
        /// The fragments' data joined in index order; null while incomplete.
        /// </summary>
        public byte[] Reply
        {
            get
            {
                lock (_lock)
                {
                    if (_fragments == null || _received != _fragments.Length) return null;
                    int length = 0;
                    foreach (byte[] f in _fragments) length += f.Length;
                    byte[] reply = new byte[length];
                    int pos = 0;
                    foreach (byte[] f in _fragments)
                    {
                        Array.Copy(f, 0, reply, pos, f.Length);
                        pos += f.Length;
                    }
                    return reply;
                }
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _fragments = null;
                _received = 0;
            }
        }
    }
}
