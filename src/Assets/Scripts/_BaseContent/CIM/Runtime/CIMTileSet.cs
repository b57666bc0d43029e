/*
 * Unpacks one flat byte block into equal-sized tiles, stored as 32-bit values or as single bytes
 * depending on a numeric format code. The constructor reads the block with a single cursor shared
 * by all tiles, so each tile starts where the previous one ended. Only the array matching the
 * format is filled and the other stays null.
 */
using UnityEngine;

namespace Briteto.CIMED {

    public class TileSet {
        public class Tile32Bit {
            public uint[] data = null;

            public Tile32Bit(int width, int height) {
                data = new uint[width * height];
            }
        }

        public class Tile8Bit {
            public byte[] data = null;

            public Tile8Bit(int width, int height) {
                data = new byte[width * height];
            }
        }

        public Tile32Bit[] tiles32Bit = null;
        public Tile8Bit[] tiles8Bit = null;

        int m_format = 0;

        int m_NumberOfTiles = 0;

        public TileSet(int numberOfTiles, int width, int height, int format, byte[] mergeBlock) {
            m_NumberOfTiles = numberOfTiles;
            m_format = format;
            uint index = 0;

            // Format 5 builds each pixel from four bytes, lowest first: bytes 0x01, 0x02, 0x03,
            // 0x04 give 0x04030201. The block must hold at least numberOfTiles * width * height *
            // 4 bytes.
            if(m_format == 5) {
                tiles32Bit = new Tile32Bit[numberOfTiles];
                for(uint tile = 0; tile < numberOfTiles; tile++) {
                    tiles32Bit[tile] = new Tile32Bit(width,height);
                    uint dataIndex = 0;
                    for(uint iy=0; iy < height; iy++) {
                        for(uint ix=0; ix < width; ix++) {
                            uint color = (uint)mergeBlock[index++];
                            color |= ((uint)mergeBlock[index++] << 8);
                            color |= ((uint)mergeBlock[index++] << 16);
                            color |= ((uint)mergeBlock[index++] << 24);
                            tiles32Bit[tile].data[dataIndex++] = color;

                        }
                    }
                }
            } else if(m_format == 3) {
                // Format 3 copies one byte per pixel, so the block needs numberOfTiles * width *
                // height bytes. Any format other than 5 or 3 leaves both tile arrays null.
                tiles8Bit = new Tile8Bit[numberOfTiles];
                for(uint tile = 0; tile < numberOfTiles; tile++) {
                    tiles8Bit[tile] = new Tile8Bit(width,height);
                    uint dataIndex = 0;
                    for(uint iy=0; iy < height; iy++) {
                        for(uint ix=0; ix < width; ix++) {
                            tiles8Bit[tile].data[dataIndex++] = mergeBlock[index++];
                        }
                    }
                }
            }
        }

        public int Format {
            get { return m_format; }
        }

        public int NumberOfTiles {
            get { return m_NumberOfTiles; }
        }

    }

}
