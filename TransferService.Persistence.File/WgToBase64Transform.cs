/*
 * Base64-encodes a stream for CryptoStream and inserts a newline after every lineLength output
 * characters. It keeps a running count of the characters emitted, and whenever a line fills, it
 * uses the spare output byte. The final partial block is encoded without an added newline.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;

namespace TransferService.Persistence.File
{
    // Base64 transform for use with CryptoStream that allows for a fixed line length.
    // The built-in ToBase64Transform does not have a way to do this.
    // The output block size is increased by one to make room for the new line character.
    [ExcludeFromCodeCoverage]
    public class WgToBase64Transform : ICryptoTransform
    {
        private ToBase64Transform _base64Transform;
        private readonly ushort _lineLength;
        public static byte NewLineCharacterValue => (byte)'\n';
        private ulong _currentSize;
        /// <summary>
        /// Counts line boundaries from 1, since the first newline is due once the count reaches one
        /// full line.
        /// </summary>
        private ulong _currentLineId = 1;

        public WgToBase64Transform(ushort lineLength)
        {
            _base64Transform = new ToBase64Transform();

            // ToBase64Transform emits 4 characters per block, so a line of 64 holds exactly 16
            // blocks. Lengths such as 62 are rejected because a break would fall inside a block.
            if (lineLength < _base64Transform.OutputBlockSize)
            {
                throw new ArgumentOutOfRangeException(nameof(lineLength), lineLength, $"Line size is lower than {_base64Transform.OutputBlockSize}");
            }

            if (lineLength % _base64Transform.OutputBlockSize != 0)
            {
                throw new ArgumentOutOfRangeException(nameof(lineLength), lineLength, $"Line size has to be multiply of {_base64Transform.OutputBlockSize}");
            }

            _lineLength = lineLength;
        }

        public void Dispose()
        {
            _base64Transform?.Dispose();
            _base64Transform = null;
        }

        public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
        {
            var result = _base64Transform.TransformBlock(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
            if (result > 0)
            {
                _currentSize += (ulong)result;

                // Both the count and the line length are multiples of 4, so with a length of 64
                // the quotient reaches 1, 2 and 3 exactly at counts 64, 128 and 192.
                if (_currentSize / _lineLength == _currentLineId)
                {
                    _currentLineId++;
                    // Relies on the output buffer being exactly OutputBlockSize long, so that its
                    // last byte directly follows the four characters just written.
                    outputBuffer[outputBuffer.Length - 1] = NewLineCharacterValue;
                    return result + 1;
                }
            }

            return result;
        }

        public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
        {
            // Leftover bytes are encoded with padding and pass through unchanged. The output ends
            // with a newline only if the last full block closed a line.
            return _base64Transform.TransformFinalBlock(inputBuffer, inputOffset, inputCount);
        }

        public bool CanReuseTransform => false;

        /// <summary>
        /// False makes CryptoStream pass one block per call, which the per-block line counting
        /// depends on.
        /// </summary>
        public bool CanTransformMultipleBlocks => false;

        public int InputBlockSize => _base64Transform.InputBlockSize;

        public int OutputBlockSize => _base64Transform.OutputBlockSize + 1;
    }
}
