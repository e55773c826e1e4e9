/*
 * Presents a GlBusProtocole link as a byte Stream. Written bytes gather in one long telegram with
 * control field 1 whose first data byte is a sequence counter; that telegram is sent when it
 * reaches 255 bytes or on Flush. Read fetches telegrams with Wait, checks that their counter is
 * the next expected value and hands out the bytes after it. Both counters start at 0 in the
 * constructor.
 */
using System;
using System.IO;

namespace PribeVia
{
    public class GlBusStream : Stream
    {
        public GlBusStream(GlBusProtocole glBusProtocole, int timeOut)
        {
            _glBusProtocole = glBusProtocole;
            // This changes the shared protocol object: from here on it rejects any received
            // telegram whose Len exceeds 255, whoever calls it.
            _glBusProtocole.MaxTelegramDataSize = MaxStreamTelegramDataSize;
            TimeOut = timeOut;
            _sendFrame = new GlBusFrame(MaxStreamTelegramDataSize);
            if (glBusProtocole.CommMode == CommMode.MasterToSlave)
            {
                _sendFrame.GlBusFrameTyp = GlBusFrameTyp.LangtelegrammMasterToSlave;
                // Convert.ToUInt16 throws OverflowException if Address is negative or above 65535.
                _sendFrame.AFeld = Convert.ToUInt16(glBusProtocole.Address);
            }
            else
            {
                _sendFrame.GlBusFrameTyp = GlBusFrameTyp.LangtelegrammSlaveToMaster;
                _sendFrame.AFeld = Convert.ToUInt16(glBusProtocole.Address);
            }

            _sendFrame.CFeld = 1;
            // Len 1 with Daten[0] = 0 means the frame holds only the counter byte until Write
            // appends payload.
            _sendFrame.Len = 1;
            _sendFrame.Daten[0] = 0;
            _recFrame = null;
            _recFrameIdx = 0;
            _recFrameCnt = 0;
            _writePosition = 0;
        }

        /// <summary>
        /// Sends the pending frame and starts the next one. On failure it throws before any reset,
        /// so the buffered payload and the counter are kept.
        /// </summary>
        private void FlushSendFrame()
        {
            if (!_glBusProtocole.send_frame(_sendFrame))
            {
                throw new Exception("Sending impossible");
            }

            _sendFrame.Len = 1;
            // The counter runs 0..255 and then wraps to 0, so 256 frames make one cycle.
            if (_sendFrame.Daten[0] == MaxStreamTelegramDataSize)
            {
                _sendFrame.Daten[0] = 0;
            }
            else
            {
                _sendFrame.Daten[0] = Convert.ToByte(_sendFrame.Daten[0] + 1);
            }
        }

        /// <summary>
        /// Returns fewer than count bytes, possibly 0, when Wait times out or a frame arrives with
        /// an unexpected counter. TimeOut applies to each frame awaited, not to the whole call.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            for (var idx = 0; idx < count; idx++)
            {
                // A frame with Len 1 has no payload: index 1 already equals Len, so the loop goes
                // on to wait for the next frame.
                while (_recFrame == null || _recFrameIdx >= _recFrame.Len)
                {
                    _recFrame = null;
                    // -1 accepts any control field.
                    if (_glBusProtocole.Wait(-1, out _recFrame, TimeOut))
                    {
                        if (_recFrame.Daten[0] == _recFrameCnt)
                        {
                            _recFrameIdx = 1;
                            if (_recFrameCnt == MaxStreamTelegramDataSize)
                            {
                                _recFrameCnt = 0;
                            }
                            else
                            {
                                _recFrameCnt = Convert.ToByte(_recFrameCnt + 1);
                            }
                        }
                        else
                        {
                            // The out-of-order frame is dropped and the expected counter stays
                            // unchanged, so only a frame carrying that value is accepted next.
                            _recFrame = null;
                            return (idx);
                        }
                    }
                    else
                    {
                        return (idx);
                    }
                }

                // Payload starts at index 1, after the counter byte.
                buffer[idx + offset] = _recFrame.Daten[_recFrameIdx];
                _recFrameIdx++;
                if (_recFrameIdx == _recFrame.Len)
                {
                    _recFrame = null;
                }
            }

            return count;
        }

        /// <summary>
        /// Bytes are placed after the counter byte and sent each time the frame reaches 255 bytes,
        /// i.e. 254 payload bytes. Example: 300 bytes written into a fresh frame send one full
        /// frame and leave 46 buffered (Len 47) until Flush or more writes.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            for (var idx = 0; idx < count; idx++)
            {
                _sendFrame.Daten[_sendFrame.Len] = buffer[idx + offset];
                _sendFrame.Len++;
                if (_sendFrame.Len == MaxStreamTelegramDataSize)
                {
                    FlushSendFrame();
                }
            }

            _writePosition += count;
        }

        /// <summary>
        /// Sends the current frame even if it holds only the counter byte; the reader still
        /// advances its counter for such a frame but yields no data from it.
        /// </summary>
        public override void Flush()
        {
            FlushSendFrame();
        }

        public override bool CanRead => true;

        public override bool CanWrite => true;

        public override bool CanSeek => false;

        public override long Length
        {
            get { throw new NotSupportedException("Length isn't supported on serial ports."); }
        }

        public override long Position
        {
            get { throw new NotSupportedException("Position isn't supported on serial ports."); }
            set { throw new NotSupportedException("Position isn't supported on serial ports."); }
        }

        public override void SetLength(long nLength)
        {
            throw new NotSupportedException("SetLength isn't supported on serial ports.");
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException("Seek isn't supported on serial ports.");
        }

        /// <summary>
        /// Also the limit given to the protocol, so each telegram carries at most 254 payload
        /// bytes.
        /// </summary>
        private const int MaxStreamTelegramDataSize = 255;
        private readonly GlBusProtocole _glBusProtocole;

        public int TimeOut;
        private long _writePosition;
        private readonly GlBusFrame _sendFrame;
        private GlBusFrame _recFrame;
        private int _recFrameIdx;
        /// <summary>
        /// Counter value expected in Daten[0] of the next received frame.
        /// </summary>
        private byte _recFrameCnt;
    }
}
