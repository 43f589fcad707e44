/*
 * Turns three DMX channels read from the input ArtNet into commands for a StreamArtNetPlayer that
 * sends on the output ArtNet. The constructor registers this object as a DMX listener on the
 * input. Each DMXUpdate first reloads the file when the folder or file channel changes, then acts
 * on the control channel when its value changes. Close unregisters the listener and ends playback.
 */
using ZensaTra.Network.ArtNet;
using System.IO;
using ZensaTra.Network;
using System.Windows;

using NetworkPlayer;

namespace NetworkPlayer.dmx
{
    class DMXPlayManager : IDMXListener, IPlayManager
    {
        private const int CHANNEL_COUNT = 3;
        private const int CH_CTRL = 0;
        private const int CH_FOLDER = 1;
        private const int CH_FILE = 2;
        /// <summary>
        /// These values are compared with the control byte shifted right by four. Raw 0-15 plays
        /// looped, 16-31 plays once, 32-47 pauses and 48-63 stops. Any higher value falls to the
        /// default branch, which also stops.
        /// </summary>
        private const int CTRL_PLAY = 0;
        private const int CTRL_PLAY_ONCE = 1;
        private const int CTRL_PAUSE = 2;
        private const int CTRL_STOP = 3;

        private int _universe;
        private ArtNet _anetOut;
        private ArtNet _anetIn;
        private DMXLibrary _lib;
        private StreamArtNetPlayer _player;
        private MainWindow _wnd;

        // -1 until the first DMX frame, so its values, zeros too, are taken as a change.
        private int _plyCtrl = -1;
        private int _folder = -1;
        private int _file = -1;

        public bool Looped
        {
            get { return _player.PlayLooped; }
        }

        public uint CurrentTime { get { return _player.CurrentTime; } }
        public int LastWaitCount { get { return _player.lastWaitCount; } }

        private int _startChannel = 1;

        /*
         * Channel 1: Play Control
         *      0: Play Looped
         *      1: Play once
         *      2: Pause
         *      3: Stop
         * Channel 2: Folder
         * Channel 3: File
         */

        internal DMXPlayManager(DMXLibrary lib, ArtNet anetOut, ArtNet anetIn, int universe, int startChannel, MainWindow wnd)
        {
            _lib = lib;
            _wnd = wnd;
            _anetOut = anetOut;
            _anetIn = anetIn;
            _player = new StreamArtNetPlayer(anetOut, null);
            _universe = universe;
            _startChannel = startChannel;
            _anetIn.AddDMXListener(this);
        }

        #region IDMXListener Member

        public int ChannelCount
        {
            get { return CHANNEL_COUNT; }
        }

        public int StartChannel
        {
            get { return _startChannel; }
        }

        public int Universe
        {
            get { return _universe; }
        }

        public void DMXUpdate(byte[] channels)
        {
            // A new folder or file only swaps the loaded file; play state changes only through the
            // control channel. The new numbers are stored even when no entry exists, so an empty
            // slot is looked up once.
            if ((channels[CH_FOLDER] != _folder) || (channels[CH_FILE] != _file))
            {
                DMXLibraryEntry e;
                _file = channels[CH_FILE];
                _folder = channels[CH_FOLDER];
                e = _lib.GetEntry(channels[CH_FOLDER], channels[CH_FILE]);
                if (e != null)
                {
                    _player.File = e.FilePath;
                    // D3 pads each number to three digits, so folder 7 and file 12 give
                    // "[007][012] ".
                    _wnd.StartTimes("[" + _folder.ToString("D3") + "][" + _file.ToString("D3") + "] " + e.FilePath, e.Playtime);
                }
            }
            //Uns interessieren nur die ersten 4 Bits von channels[0]
            if ((channels[CH_CTRL] >> 4) != _plyCtrl)
            {
                // Raw 37 shifted right by four gives 2, which pauses. Changes in the lower four
                // bits alone trigger nothing.
                _plyCtrl = channels[CH_CTRL] >> 4;
                switch (_plyCtrl)
                {
                    case CTRL_PLAY:
                        _player.PlayLooped = true;
                        _player.Play();
                        break;
                    case CTRL_PLAY_ONCE:
                        _player.PlayLooped = false;
                        _player.Play();
                        break;
                    case CTRL_PAUSE:
                        _player.Pause();
                        break;
                    case CTRL_STOP:
                    default:
                        _player.Stop();
                        break;
                }
            }
        }

        public void Close()
        {
            _anetIn.RemoveDMXListener(this);
            // When input and output are the same ArtNet object it is not closed here. Only a
            // separate input object is closed and released.
            if (_anetIn != _anetOut)
            {
                _anetIn.Close();
                _anetIn = null;
            }
            // Call Close last: it sets _player to null, and Looped, CurrentTime and DMXUpdate all
            // use _player.
            _player.Close();
            _player = null;
            _anetOut = null;
        }
        #endregion
    }
}
