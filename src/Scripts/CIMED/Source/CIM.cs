/// \defgroup UnityScripts
///@{
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using Unity.IO.Compression;

namespace Briteto.CIMED
{
    /// <summary>
	/// This is the <b>C</b>haracter <b>I</b>mport <b>M</b>odel object for TEd. It encapsulates a number of sprite sequences using the one set of tiles.
	/// </summary>
    public class CIM
    {
        /// <summary>
        /// Upper limit in pixels for each side of a generated tile texture. CreateMesh makes every
        /// full texture this size and clamps the smaller last texture to it.
        /// </summary>
        private static int maxTextureSize = 1024;

        /// <summary>
        /// Returns the model cached for this asset, and parses and caches it only on the first
        /// request. isPalette counts only on that first request: when it is false, the new model is
        /// passed to PaletteManager.RefreshCIMPalettes. Later calls with the same asset return the
        /// cached instance with no palette refresh, whatever flag they pass.
        /// </summary>
        public static CIM CreateCIM(TextAsset textAsset, bool isPalette)
        {
            CIM cim = null;

            if (!cimDictionary.TryGetValue(textAsset, out cim))
            {
                cim = new CIM(textAsset);
                // The model is cached only after its constructor returns, so a parse that throws
                // leaves nothing in the dictionary and the next call for that asset parses again.
                cimDictionary.Add(textAsset, cim);
                if (!isPalette)
                    PaletteManager.RefreshCIMPalettes(cim);
            }
            return cim;
        }

        /// <summary>
        /// Tile width in pixels, taken from the TILE_SET TileWidth attribute, or 16 when that
        /// attribute is absent.
        /// </summary>
        public int TileWidth
        {
            get
            {
                return tileWidth;
            }        
        }

        /// <summary>
        /// Tile height in pixels, taken from the TILE_SET TileHeight attribute, or 16 when that
        /// attribute is absent.
        /// </summary>
        public int TileHeight
        {
            get
            {
                return tileHeight;
            }        
        }

        /// <summary>
        /// Taken from the SEQUENCES NumberOfSequences attribute, and zero when that element is
        /// absent. GetSequence(string) scans this many entries.
        /// </summary>
        public int SequenceCount
        {
            get
            {
                return numberOfSequences;
            }
        }

        /// <summary>
        /// Passed to the TileSet constructor when the TILE_SET Data attribute is read.
        /// </summary>
        private int numberOfTiles;
        private int tileWidth;
        private int tileHeight;
        /// <summary>
        /// Passed to TileSet. CreateMesh branches on tileSet.Format and handles two values: 3 gives
        /// 8-bit index tiles with a palette texture, and 5 gives 32-bit colour tiles.
        /// </summary>
        private int format;
        /// <summary>
        /// Holds the decoded tiles only during construction. CreateMesh sets it to null once the
        /// tiles have been packed into textures.
        /// </summary>
        private TileSet tileSet;
        /// <summary>
        /// Frames in file order, allocated by FRAME_POOL and filled by successive FRAME elements.
        /// GetFrame indexes this array.
        /// </summary>
        private Frame[] framePool;
        /// <summary>
        /// The same Frame objects keyed by their ID, used by CELL centre-point lookups and
        /// GetFrameFromID. A duplicate ID makes Dictionary.Add throw, which ends construction.
        /// </summary>
        private Dictionary<uint, Frame> framePoolDictionary = new Dictionary<uint, Frame>();
        private Sequence[] sequences;
        private int numberOfFrames;
        private int numberOfSequences;
        /// <summary>
        /// Created only when the tile set format is 3. While it is null, PE elements are ignored.
        /// </summary>
        private Palette palette;
        /// <summary>
        /// One material per generated texture. Its index matches textures and the values stored in
        /// each Frame's MaterialIndices.
        /// </summary>
        private Material[] materials;
        public Material[] Materials
        {
            get { return materials; }
        }
        
        /// <summary>
        /// Number of square textures needed to hold all tiles, worked out in CreateMesh from how
        /// many bordered tiles fit on one maximum-size texture.
        /// </summary>
        private int numberOfTextures;
        private Texture2D[] textures;

        // Per-CIM properties
        public int MeshPageCount
        {
            // CreateMesh sets this once per frame, so after construction it holds the mesh count
            // of the last frame in the pool, not a maximum over all frames.
            get;
            set;
        }

        public Texture2D TexturePalette
        {
            get
            {
                return texturePalette;
            }
        }

        /// <summary>
        /// Square texture of NumberOfColours by NumberOfColours. Each row is one palette, and every
        /// row starts as the parsed colours. It exists only for format 3 and stays null for format
        /// 5.
        /// </summary>
        private Texture2D texturePalette;

        /// <summary>
        /// Process-wide cache keyed by the TextAsset instance and shared by every caller of
        /// CreateCIM.
        /// </summary>
        static private Dictionary<TextAsset, CIM> cimDictionary = new Dictionary<TextAsset, CIM>();
        /// <summary>
        /// Drops all cached models so that later CreateCIM calls parse again. Models already handed
        /// out keep their textures, materials and meshes.
        /// </summary>
        public static void ResetDictionary()
        {
            if (cimDictionary != null)
                cimDictionary.Clear();
        }

		/// <summary>
		/// Constructs a new character import model from the XML definition held in the specified text asset
		/// </summary>
		/// <param name="textAsset">contains the XML definition of this character import model</param>
        public CIM(TextAsset textAsset)
        {
            // Defaults used when TILE_SET leaves out attributes: 16 by 16 tiles, with no tiles and
            // no frames until the counts are read.
            numberOfTiles = 0;
            tileWidth = 16;
            tileHeight = 16;  
            format = 0; 
            numberOfFrames = 0;

            // Running cursors. nextFrameIndex counts FRAME elements into framePool.
            // nextSequenceIndex counts SEQUENCE elements, so the current sequence is
            // nextSequenceIndex-1. nextCellIndex is the next slot in that sequence's cells and
            // goes back to zero on each SEQUENCE.
            int nextFrameIndex = 0;
            int nextSequenceIndex = 0;
            int nextCellIndex = 0;

            // The XML is read forward only, so element order matters. TILE_SET must come before
            // FRAME, whose data is split using its tile size, and before PALETTE. FRAME_POOL must
            // come before FRAME and SEQUENCES before SEQUENCE. Each CELL or DATA_POINT must follow
            // the element it belongs to.
            XmlTextReader textReader = new XmlTextReader(new StringReader(textAsset.text));
            // With no resolver, the reader does not fetch any external resource that the document
            // refers to.
            textReader.XmlResolver = null;

            Byte[] buffer;
            Byte[] buffer2;
            Stream cimStream;
            DeflateStream compressedStream;
            int uncompressedBufferLength;

            // Construct XML reader and parse it
            while (textReader.Read())
            {             
                // Only start tags carry data. Text and end-tag nodes fall through without effect.
                switch (textReader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (textReader.Name.CompareTo("TILE_SET") == 0)
                        {       
                            // Attributes are handled in document order. The TileSet is built the
                            // moment Data is read, using whatever NumberOfTiles, TileWidth,
                            // TileHeight and Format have been set by then, so those must appear
                            // before Data.
                            while (textReader.MoveToNextAttribute())
                            {
                                if (textReader.Name.CompareTo("NumberOfTiles") == 0)
                                {
                                    numberOfTiles = Convert.ToInt32(textReader.Value);                               
                                }
                                else if (textReader.Name.CompareTo("TileWidth") == 0)
                                {
                                    tileWidth = Convert.ToInt32(textReader.Value);                             
                                }
                                else if (textReader.Name.CompareTo("TileHeight") == 0)
                                {
                                    tileHeight = Convert.ToInt32(textReader.Value);                       
                                }
                                else if (textReader.Name.CompareTo("Format") == 0)
                                {
                                    format = Convert.ToInt32(textReader.Value);
                                }
                                else if (textReader.Name.CompareTo("Data") == 0)
                                {
                                    // The decoded bytes are a four-byte big-endian uncompressed
                                    // length, two header bytes, the deflate body and four trailing
                                    // bytes.
                                    buffer = Convert.FromBase64String(textReader.Value);

                                    // Big-endian assembly. For example, leading bytes 00 00 10 00
                                    // give 0x1000, which is 4096 bytes after decompression.
                                    uncompressedBufferLength = buffer[0] << 24 |
                                        buffer[1] << 16 |
                                        buffer[2] << 8 |
                                        buffer[3];

                                    // The window starts after the four length bytes and the two
                                    // header bytes, and stops four bytes before the end. A
                                    // 110-byte buffer gives bytes 6 to 105, which is 100 bytes of
                                    // deflate data.
                                    cimStream = new MemoryStream(buffer, 6, buffer.Length - 10);

                                    // Discard the first two bytes of the compressed data because they just indicate 
                                    // the decompression method used. This is fixed for the assets
                                    // built by the build server, so just assume its fixed for all other 
                                    // streams, too.

                                    buffer2 = new Byte[uncompressedBufferLength];

                                    compressedStream = new DeflateStream(cimStream, CompressionMode.Decompress);
                                    // buffer2 was sized from the header length, and this one Read
                                    // call is asked to fill all of it from offset 0.
                                    compressedStream.Read(buffer2, 0, uncompressedBufferLength);
                                    // TileSet gets the decompressed bytes. CreateMesh later reads
                                    // its tiles8Bit or tiles32Bit array, depending on Format.
                                    tileSet = new TileSet(numberOfTiles, tileWidth, tileHeight, format, buffer2);

                                    // The decompressor is closed first, then the memory stream
                                    // under it.
                                    compressedStream.Close();
                                    cimStream.Close();
                                }
                            }                       
                        }
                        else if (textReader.Name.CompareTo("FRAME_POOL") == 0)
                        {      
                            // Every Frame object is allocated here before any FRAME element is
                            // read. FRAME elements then fill them in order, so there must be no
                            // more FRAME elements than NumberOfFrames.
                            while (textReader.MoveToNextAttribute())
                            {
                                if (textReader.Name.CompareTo("NumberOfFrames") == 0)
                                {
                                    numberOfFrames = Convert.ToInt32(textReader.Value);
                                    framePool = new Frame[numberOfFrames];
                                    for (int iFrame = 0; iFrame < numberOfFrames; iFrame++)
                                    {
                                        framePool[iFrame] = new Frame();
                                    }
                                }
                            }                       
                        }
                        else if (textReader.Name.CompareTo("FRAME") == 0)
                        {
                            // The attributes fill framePool[nextFrameIndex]. Width and Height must
                            // come before Data, because SetData works out the tile map size from
                            // them. The frame needs an ID before CELL elements can find it.
                            while (textReader.MoveToNextAttribute())
                            {
                                if (textReader.Name.CompareTo("ID") == 0)
                                {
                                    framePool[nextFrameIndex].FrameID = Convert.ToUInt32(textReader.Value);
                                    // The frame is registered under its ID as soon as the ID is
                                    // read. A second frame with the same ID throws here.
                                    framePoolDictionary.Add(framePool[nextFrameIndex].FrameID, framePool[nextFrameIndex]);
                                }
                                else if (textReader.Name.CompareTo("Width") == 0)
                                {
                                    framePool[nextFrameIndex].Width = Convert.ToUInt32(textReader.Value);                       
                                }
                                else if (textReader.Name.CompareTo("Height") == 0)
                                {
                                    framePool[nextFrameIndex].Height = Convert.ToUInt32(textReader.Value);                       
                                }
                                else if (textReader.Name.CompareTo("Format") == 0)
                                {

                                }
                                else if (textReader.Name.CompareTo("CPX") == 0)
                                {
                                    framePool[nextFrameIndex].CentrePointX = Convert.ToInt32(textReader.Value);
                                }
                                else if (textReader.Name.CompareTo("CPY") == 0)
                                {
                                    framePool[nextFrameIndex].CentrePointY = Convert.ToInt32(textReader.Value);
                                }
                                else if (textReader.Name.CompareTo("Data") == 0)
                                {
                                    // Same packing as the TILE_SET data: a four-byte length, two
                                    // skipped bytes, the deflate body and four excluded trailing
                                    // bytes.
                                    buffer = Convert.FromBase64String(textReader.Value);

                                    uncompressedBufferLength = buffer[0] << 24 |
                                        buffer[1] << 16 |
                                        buffer[2] << 8 |
                                        buffer[3];

                                    cimStream = new MemoryStream(buffer, 6, buffer.Length - 10);
                                    buffer2 = new Byte[uncompressedBufferLength];
                                    compressedStream = new DeflateStream(cimStream, CompressionMode.Decompress);
                                    compressedStream.Read(buffer2, 0, uncompressedBufferLength);

                                    // Splits the data into a tile map using the tile size read so
                                    // far, which is 16 by 16 if TILE_SET has not set it.
                                    framePool[nextFrameIndex].SetData(buffer2, tileWidth, tileHeight);

                                    compressedStream.Close();
                                    cimStream.Close();
                                }
                            }                       
                            // The index moves on after every FRAME, whether or not it had Data, so
                            // a frame without Data keeps a null tile map. DATA_POINT elements that
                            // follow attach to this frame through nextFrameIndex-1.
                            nextFrameIndex++;
                        }
                        else if (textReader.Name.CompareTo("SEQUENCES") == 0)
                        {     
                            // Allocates every Sequence up front. SEQUENCE elements then fill them
                            // in order, so there must be no more of them than NumberOfSequences.
                            while (textReader.MoveToNextAttribute())
                            {
                                if (textReader.Name.CompareTo("NumberOfSequences") == 0)
                                {
                                    numberOfSequences = Convert.ToInt32(textReader.Value);
                                    sequences = new Sequence[numberOfSequences];
                                    for (int iSeq = 0; iSeq < numberOfSequences; iSeq++)
                                    {
                                        sequences[iSeq] = new Sequence();
                                    }
                                }
                            }
                        }
                        else if (textReader.Name.CompareTo("SEQUENCE") == 0)
                        {
                            while (textReader.MoveToNextAttribute())
                            {
                                if (textReader.Name.CompareTo("Name") == 0)
                                {
                                    sequences[nextSequenceIndex].Name = textReader.Value;                               
                                }
                                else if (textReader.Name.CompareTo("Freq") == 0)
                                {
                                    // Convert.ToSingle(string) parses with the current culture's
                                    // number format.
                                    sequences[nextSequenceIndex].AnimationFrequency = System.Convert.ToSingle(textReader.Value);                             
                                }
                                else if (textReader.Name.CompareTo("NumberOfCells") == 0)
                                {    
                                    int numberOfCells = Convert.ToInt32(textReader.Value);
                                    // When NumberOfCells is zero or absent, cells stays null, so
                                    // such a sequence cannot take CELL children.
                                    if (numberOfCells != 0)
                                    {
                                        sequences[nextSequenceIndex].cells = new Sequence.Cell[numberOfCells];
                                    }
                                }
                            }   
                            // The index moves on before the CELL children are read, which is why
                            // CELL uses nextSequenceIndex-1. The cell cursor goes back to zero for
                            // the new sequence.
                            nextSequenceIndex++;
                            nextCellIndex = 0;
                        }
                        else if (textReader.Name.CompareTo("CELL") == 0)
                        {   
                            // Fills the next cell slot of the most recent sequence. There must be
                            // no more CELL elements than its NumberOfCells.
                            sequences[nextSequenceIndex-1].cells[nextCellIndex] = new Sequence.Cell();
                            Sequence.Cell cell = sequences[nextSequenceIndex-1].cells[nextCellIndex];
                            // These flags record whether the cell gives its own centre point. Any
                            // coordinate it leaves out is copied from the referenced frame below.
                            bool bSetCPX = false;
                            bool bSetCPY = false;
                            while (textReader.MoveToNextAttribute())
                            {
                                if (textReader.Name.CompareTo("ID") == 0)
                                {
                                    cell.FrameID = Convert.ToUInt32(textReader.Value);                  
                                }
                                else if (textReader.Name.CompareTo("CPX") == 0)
                                {
                                    cell.CentrePointX = Convert.ToInt32(textReader.Value);
                                    bSetCPX = true;
                                }
                                else if (textReader.Name.CompareTo("CPY") == 0)
                                {
                                    cell.CentrePointY = Convert.ToInt32(textReader.Value);
                                    bSetCPY = true;
                                }
                            }

                            if (bSetCPX == false)
                            {
                                // The frame with this ID must already have been read.
                                // GetFrameFromID returns null for an unknown ID, and reading its
                                // centre point would then throw.
                                Frame frame = GetFrameFromID(cell.FrameID);
                                cell.CentrePointX = frame.CentrePointX;
                            }

                            if (bSetCPY == false)
                            {
                                Frame frame = GetFrameFromID(cell.FrameID);
                                cell.CentrePointY = frame.CentrePointY;
                            }

                            nextCellIndex++;
                        }
                        else if (textReader.Name.CompareTo("PALETTE") == 0)
                        {    
                            // Only format-3 tile sets get a palette. tileSet must already exist
                            // here, so TILE_SET must come before PALETTE.
                            if (tileSet.Format == 3)
                            {   
                                palette = new Palette();
                            }
                            while (textReader.MoveToNextAttribute())
                            {
                                if (palette != null)
                                {
                                    if (textReader.Name.CompareTo("NumberOfColours") == 0)
                                    {
                                    }                         
                                }
                            }
                        }
                        else if (textReader.Name.CompareTo("PE") == 0)
                        {                       
                            while (textReader.MoveToNextAttribute())
                            {                            
                                if (palette != null)
                                {
                                    if (textReader.Name.CompareTo("Colour") == 0)
                                    {
                                        // Each Colour is a hex string parsed in base 16, which
                                        // accepts the added 0x prefix; for example, FF102030
                                        // becomes 0xFF102030. Colours are appended in document
                                        // order, up to the palette's 256-entry capacity.
                                        uint colour = Convert.ToUInt32("0x" + textReader.Value, 16);
                                        palette.AddColour(colour);                                   
                                    }                           
                                }
                            }
                        }
                        else if (textReader.Name.CompareTo("DATA_POINT") == 0)
                        {
                            // Absent X, Y or Type attributes leave zero.
                            int x = 0;
                            int y = 0;
                            int type = 0;
                            while (textReader.MoveToNextAttribute())
                            {
                                if (textReader.Name.CompareTo("X") == 0)
                                {
                                    x = Convert.ToInt32(textReader.Value);
                                }
                                else if (textReader.Name.CompareTo("Y") == 0)
                                {
                                    y = Convert.ToInt32(textReader.Value);
                                }
                                else if (textReader.Name.CompareTo("Type") == 0)
                                {
                                    type = Convert.ToInt32(textReader.Value);
                                }
                            }

                            Frame.DataPoint dataPoint = new Frame.DataPoint(x, y, type);
                            // Attaches to the most recently read FRAME. A DATA_POINT that comes
                            // before any FRAME would index -1.
                            framePool[nextFrameIndex-1].AddDataPoint(dataPoint);
                        }
                        else
                        {
                            // For other elements, the attributes are stepped over and ignored.
                            while (textReader.MoveToNextAttribute())
                            {
                            }
                        }
                        break;
                    case XmlNodeType.Text:                        
                        break;
                    case XmlNodeType.EndElement:                        
                        break;
                }
            }

            // Builds the textures, materials and per-frame meshes from the parsed data. The asset
            // name becomes part of each material name.
            CreateMesh(textAsset.name);
        }

        /// <summary>
        /// Ceiling division by the tile width. For 16-pixel tiles, 32 pixels gives 2 tiles, and 33
        /// pixels gives 2 with remainder 1, so 3.
        /// </summary>
        private uint GetWidthInTiles(uint widthInPixels)
        {
            uint widthInTiles = widthInPixels / (uint)tileWidth;
            if ((widthInPixels % (uint)tileWidth) != 0)
            {
                widthInTiles++;
            }
            return widthInTiles;
        }

        /// <summary>
        /// Ceiling division by the tile height, the same as GetWidthInTiles. For 16-pixel tiles, 48
        /// pixels gives 3 and 50 gives 4.
        /// </summary>
        private uint GetHeightInTiles(uint heightInPixels)
        {
            uint heightInTiles = heightInPixels / (uint)tileHeight;
            if ((heightInPixels % (uint)tileHeight) != 0)
            {
                heightInTiles++;
            }
            return heightInTiles;
        }

        /// <summary>
        /// Finds the smallest power of two at or above the value: subtract one, copy the highest
        /// set bit into every lower bit, then add one. For example, 180 becomes 179 (10110011),
        /// then 255, then 256. An exact power such as 256 stays 256. Zero wraps to the maximum and
        /// back to zero.
        /// </summary>
        private uint GetGreaterEqualPow2( uint uValue )
        {
            uValue--;
            uValue |= uValue >> 16;
            uValue |= uValue >> 8;
            uValue |= uValue >> 4;
            uValue |= uValue >> 2;
            uValue |= uValue >> 1;
            uValue++;
            return uValue;
        }

        /// <summary>
        /// Rounds up to a multiple of uPow2, which must be a power of two for the mask to work. For
        /// example, (37, 16) gives 52 &amp; ~15, which is 48, and (48, 16) stays 48.
        /// </summary>
        private uint TSERoundUpToPowerOf2( uint uValue, uint uPow2 )
        {
            uint uBits = uPow2-1;
            return (uValue + uBits) & ~uBits;
        }

        /// <summary>
        /// Works in two phases. First it packs every tile into one or more square textures, each
        /// tile with a copied one-pixel border. Then it builds quads for each frame whose UVs point
        /// at those tiles, split per texture. The slot arithmetic in the second phase must mirror
        /// the packing order of the first.
        /// </summary>
        private void CreateMesh( string materialName)
        {
            int col;
            int row;
            int frameIndex;
            int character;
            int vertIndex;

            // First need to build the textures and materials for this CIM
            int numberOfCharacters = tileSet.NumberOfTiles;

            // Reciprocals of the tile size, which turn pixel measures into mesh units where one
            // tile is one unit.
            float UVTileWidth = 1.0f / tileWidth;
            float UVTileHeight = 1.0f / tileHeight;

            // A one-pixel border on each side of each tile, copied from the tile's edge pixels, so
            // that sampling at a tile edge reads that tile's own colours.
            int borderedTileWidth = tileWidth + 2;
            int borderedTileHeight = tileHeight + 2;

            // To accommodate the border used to remove seams from higher mip levels, 
            // we've selected a texture size of 1024x1024.
            // Our max tex size is 1024
            // Each texture can fit (maxTexSize / borderedTileWidth) * (maxTexSize / borderedTileHeight)
            int numCharsPerTex = (maxTextureSize / borderedTileWidth) * (maxTextureSize / borderedTileHeight);
            // Ceiling division. With 16 by 16 tiles the bordered size is 18, 1024/18 gives 56
            // slots per side, and so 3136 tiles per texture. 5000 tiles need 1 full texture plus
            // 1864 left over, so 2 textures.
            numberOfTextures = numberOfCharacters / numCharsPerTex;
            if( numberOfCharacters % numCharsPerTex != 0 )
            {
                numberOfTextures++;
            }
            // Work out how many chars will go on the final texture and update the size of that texture accordingly.
            // Note, textures are always square powers of two here.
            int numCharsOnLastTexture = numberOfCharacters - (numberOfTextures - 1) * numCharsPerTex;
            int maxIter = (int)Math.Ceiling(Math.Sqrt(numCharsOnLastTexture));
            int texSizeLastTexture = Math.Min(maxTextureSize, (int)GetGreaterEqualPow2( (uint)(maxIter * Math.Max(borderedTileWidth, borderedTileHeight)) ));

            materials = new Material[numberOfTextures];
            textures = new Texture2D[numberOfTextures];

            // Pixels in one bordered tile, for example 18*18 = 324 for 16 by 16 tiles. Format 5
            // stages one tile at a time in a buffer of this size.
            int numPixels = borderedTileWidth * borderedTileHeight;
            Color32 [] buffer32Bit = null;

            // The staging buffer starts fully transparent and is reused for every tile. Every cell
            // is overwritten for each tile, so no data carries over from one tile to the next.
            if( tileSet.Format == 5 )
            {
                buffer32Bit = new Color32[ numPixels ];
                for( int i=0; i < numPixels; i++ )
                {
                    buffer32Bit[i] = new Color32( 0, 0, 0, 0 );
                }
                texturePalette = null;
            }
            else if( tileSet.Format == 3 )
            {
                // Palettes are always square powers of two
                texturePalette = new Texture2D((int)palette.NumberOfColours, (int)palette.NumberOfColours, TextureFormat.ARGB32, false);
                // Every one of the NumberOfColours rows gets the full colour list, so each row
                // starts as a copy of the parsed palette that SetPalette can later replace.
                buffer32Bit = new Color32[(int)(palette.NumberOfColours * palette.NumberOfColours)];
                for( uint paletteRow=0; paletteRow < palette.NumberOfColours; paletteRow++ )
                {
                    for(uint col2=0; col2 < palette.NumberOfColours; col2++ )
                    {
                        uint colour = palette.GetColour(col2);
                        uint idx = paletteRow * palette.NumberOfColours + col2;
                        // A colour is packed as ARGB in one uint, with alpha in the top byte. For
                        // example, 0xFF102030 gives r 0x10, g 0x20, b 0x30 and a 0xFF.
                        buffer32Bit[ idx ] = new Color32( (byte)((colour >> 16) & 0xffU), (byte)((colour >> 8) & 0xffU), (byte)(colour & 0xffU), (byte)((colour >> 24) & 0xffU));
                    }
                }
                texturePalette.SetPixels32(0, 0, (int)palette.NumberOfColours, (int)palette.NumberOfColours, buffer32Bit);

                texturePalette.hideFlags = HideFlags.DontSave;
                // Point filtering and clamping make each lookup return one exact palette entry
                // without blending neighbours.
                texturePalette.filterMode = FilterMode.Point;
                texturePalette.wrapMode = TextureWrapMode.Clamp;
                // Do this now, not inside the loop because the palette should be the same for all textures in this CIM
                texturePalette.Apply(false);
                buffer32Bit = null;
            }

            // Fill the textures with the character map tile data
            int nextCharacter = 0;
            // Stops early once every tile has been placed, so spare textures are not created.
            for( int curTexture = 0; curTexture < numberOfTextures && nextCharacter < numberOfCharacters; curTexture++ )
            {
                // Only the last texture uses the reduced size. All others are maxTextureSize
                // square.
                int texSize = curTexture == (numberOfTextures-1) ? texSizeLastTexture : maxTextureSize;
                // numTilesPerColumn counts slots across, using the bordered width, and
                // numTilesPerRow counts slots down. The col loop runs fastest, so tile k on a
                // texture lands in slot col = k % numTilesPerColumn, row = k / numTilesPerColumn.
                int numTilesPerColumn = texSize / borderedTileWidth;
                int numTilesPerRow = texSize / borderedTileHeight;

                byte[] buffer8Bit = null;
                if( tileSet.Format == 5 )
                {
                    // The 32-bit path uses full-colour textures with the translucent shader.
                    textures[curTexture] = new Texture2D(texSize, texSize, TextureFormat.ARGB32, false);   

                    Shader shader = Shader.Find("Briteto/Unlit/UnlitTranslucent");
                    materials[curTexture] = new Material(shader);
                    materials[curTexture].hideFlags = HideFlags.DontSave;

                    materials[curTexture].SetTexture(0, textures[curTexture]);
                }
                else if( tileSet.Format == 3 )
                {
                    // The 8-bit path keeps one byte per pixel, the tile's palette index. The
                    // paletted material also gets texturePalette as _PaletteTex.
                    textures[curTexture] = new Texture2D(texSize, texSize, TextureFormat.Alpha8, false);
                    buffer8Bit = new byte[ texSize * texSize ];

                    Shader shader = Shader.Find("Briteto/Unlit/UnlitTranslucentPaletted");
                    materials[curTexture] = new Material(shader);

                    materials[curTexture].hideFlags = HideFlags.DontSave;

                    materials[curTexture].SetTexture(0, textures[curTexture]);
                    materials[curTexture].SetTexture("_PaletteTex", texturePalette);
                }

                // The material names have a part that is acquired from the character map asset name at runtime
                materials[curTexture].name = "MAT" + materialName + curTexture;

                textures[curTexture].hideFlags = HideFlags.DontSave;
                // Point filtering and clamping, set on every texture regardless of format.
                textures[curTexture].filterMode = FilterMode.Point;
                textures[curTexture].wrapMode = TextureWrapMode.Clamp;

                // The textures have bordered tiles
                for (row = 0; row < numTilesPerRow && nextCharacter < numberOfCharacters; row++)
                {
                    for (col = 0; col < numTilesPerColumn && nextCharacter < numberOfCharacters; col++)
                    {
                        if( tileSet.Format == 5 )
                        {
                            // Each pixel is one packed ARGB uint, stored row by row, tileWidth
                            // pixels wide.
                            TileSet.Tile32Bit tile = tileSet.tiles32Bit[nextCharacter++];

                            // Make a bordered tile
                            for (int y = 0; y < tileHeight; y++)
                            {
                                for (int x = 0; x < tileWidth; x++)
                                {
                                    int i = (y * tileWidth) + x;

                                    // An interior pixel moves one row down and one column across
                                    // into the bordered buffer. For 16-wide tiles, (0,0) goes to
                                    // 1*18+1 = 19 and (15,15) goes to 16*18+16 = 304.
                                    vertIndex = ((y+1) * borderedTileWidth) + x + 1;                                    
                                    buffer32Bit[vertIndex].a = (byte)((tile.data[i] >> 24) & 0xFF);
                                    buffer32Bit[vertIndex].r = (byte)((tile.data[i] >> 16) & 0xFF);
                                    buffer32Bit[vertIndex].g = (byte)((tile.data[i] >> 8) & 0xFF);
                                    buffer32Bit[vertIndex].b = (byte)(tile.data[i] & 0xFF);
    
                                    // Add borders to left and right edges
                                    if( x == 0 )
                                    {
                                        // Left Border
                                        buffer32Bit[vertIndex - 1] = buffer32Bit[vertIndex];
                                    }
                                    // The left border took index vertIndex-1 at x = 0. The right
                                    // border copies the last pixel into the column after it.
                                    if (x == (tileWidth - 1))
                                    {
                                        // Right Border
                                        buffer32Bit[vertIndex + 1] = buffer32Bit[vertIndex];
                                    }                          
                                }
                                // Add borders to top and bottom edges                             
                                if( y == 0 )
                                {
                                    // Top Border                        
                                    for( int x = 0; x < borderedTileWidth; x++ )
                                    {
                                        // Runs once row y = 0 is complete, side borders included.
                                        // It copies bordered row 1 into row 0, so the top corners
                                        // get the edge pixels too.
                                        buffer32Bit[x] = buffer32Bit[ x+borderedTileWidth ];
                                    }
                                }
                                if (y == (tileHeight - 1))
                                {
                                    // Bottom border
                                    for( int x = 0; x < borderedTileWidth; x++ )
                                    {
                                        // Copies bordered row tileHeight into the row after it.
                                        // For 16-high tiles, indices 288 to 305 go to 306 to 323,
                                        // the last pixel of the 324-pixel buffer.
                                        vertIndex = ((y+1) * borderedTileWidth) + x;
                                        buffer32Bit[ vertIndex + borderedTileWidth ] = buffer32Bit[ vertIndex ];
                                    }
                                }
                            }

                            // Writes the bordered tile into its slot, starting at pixel (col*18,
                            // row*18) for 16 by 16 tiles.
                            textures[curTexture].SetPixels32(col * borderedTileWidth, row * borderedTileHeight, borderedTileWidth, borderedTileHeight, buffer32Bit);
                        }
                        else if( tileSet.Format == 3 )
                        {
                            // Each pixel of an 8-bit tile is one palette index byte.
                            TileSet.Tile8Bit tile = tileSet.tiles8Bit[nextCharacter++];

                            // This path writes straight into the whole-texture buffer, and
                            // texOffset is the first byte of the slot. For a 256 texture with
                            // 18-pixel slots, row 1, column 2 starts at 1*18*256 + 2*18 = 4644.
                            int texOffset = row * borderedTileHeight * texSize + col * borderedTileWidth;

                            for (int y = 0; y < tileHeight; y++)
                            {
                                for (int x = 0; x < tileWidth; x++)
                                {
                                    int i = (y * tileWidth) + x;

	                                // The row stride here is texSize, not the bordered width,
	                                // because the buffer spans the whole texture.
	                                vertIndex = ((y+1) * texSize) + x + 1;                                    
                                    buffer8Bit[texOffset + vertIndex] = tile.data[i];
    
                                    // Add borders to left and right edges
                                    if( x == 0 )
                                    {
                                        // Left Border
                                        buffer8Bit[texOffset + vertIndex - 1] = buffer8Bit[texOffset + vertIndex];
                                    }
                                    if (x == (tileWidth - 1))
                                    {
                                        // Right Border
                                        buffer8Bit[texOffset + vertIndex + 1] = buffer8Bit[texOffset + vertIndex];
                                    }                          
                                }
                                // Add borders to top and bottom edges                             
                                if( y == 0 )
                                {
                                    // Top Border                        
                                    for( int x = 0; x < borderedTileWidth; x++ )
                                    {
                                        // The top border copies the slot's row 1 into its row 0,
                                        // one texture row (texSize bytes) away.
                                        buffer8Bit[texOffset + x] = buffer8Bit[texOffset + x + texSize];
                                    }
                                }
                                if (y == (tileHeight - 1))
                                {
                                    // Bottom border
                                    for( int x = 0; x < borderedTileWidth; x++ )
                                    {
                                        vertIndex = ((y+1) * texSize) + x;
                                        // The bottom border copies the slot's row tileHeight into
                                        // the row below it, which is texSize bytes further on.
                                        buffer8Bit[texOffset + vertIndex + texSize] = buffer8Bit[texOffset + vertIndex];
                                    }
                                }
                            }
                        }
                    }
                }

                if( tileSet.Format == 3 )
                {
                    // The finished index buffer goes in as one block. Its texSize*texSize length
                    // matches one byte per pixel for Alpha8.
                    textures[curTexture].LoadRawTextureData(buffer8Bit);
                    buffer8Bit = new byte[texSize * texSize];  
                }

                // Uploads the pixels without generating mipmaps.
                textures[curTexture].Apply(false);
            }

            

            // We're done with the tile set data.
            tileSet = null;     

            // Fill in each frame's mesh data. 
            for (frameIndex = 0; frameIndex < numberOfFrames; frameIndex++)
            {
                // Each frame gets its own meshes. Frames with a zero width or height produce no
                // tiles, so their tile map is never read.
                Frame frame = framePool[frameIndex];

                // Number of tiles horizontally and vertically in the frame.
                uint widthInTiles = GetWidthInTiles(frame.Width);
                // The frame size in tiles, rounded up, so a partial tile at the edge still gets a
                // quad.
                uint heightInTiles = GetHeightInTiles(frame.Height);

                // Size of one tile in mesh units
                float offsetFactor = 1.0f;
                float xPos = 0;
                // Frames are centred on the origin in tile units. A 48-pixel-high frame with
                // 16-pixel tiles starts at y = -1.5.
                float yPos = -(frame.Height * 0.5f) * UVTileHeight;
                float zPos = 0;

                List<Vector3> vertices = new List<Vector3>();
                List<Vector2> uvs = new List<Vector2>();
                List<int> triangles = new List<int>();

                // These are parallel lists: mesh i is drawn with materials[materialIndices[i]].
                List<Mesh> meshes = new List<Mesh>();
                List<int> materialIndices = new List<int>();


                // The tile map is walked once per texture, so each mesh refers to a single
                // texture. A frame whose tiles span two textures ends up with at least two meshes.
                for (int curTexture = 0; curTexture < numberOfTextures; curTexture++)
                {
                    // Process the characters from top to bottom
                    yPos = -(frame.Height * 0.5f) * UVTileHeight;
                    // Map row heightInTiles-1 is placed at the lowest y and row 0 at the highest,
                    // so row 0 of the tile map is the top of the frame.
                    for (row = (int)heightInTiles - 1; row >= 0; row--)
                    {
                        // Process from left to right
                        xPos = -(frame.Width * 0.5f) * UVTileWidth;
                        for (col = 0; col < widthInTiles; col++)
                        {
                            // The tile map is stored row-major, with widthInTiles entries per row.
                            Frame.TileMap.CharMapLocation charMapLoc = frame.tileMap.charMapLocation[row * widthInTiles + col];

                            // Don't bother to process if the tile is hidden
                            if ((charMapLoc.m_nHardwareAttributes & 0x4) == 0)
                            {   
                                // Bit 0x4 hides a tile: it gets no quad, but xPos still advances
                                // below, so its neighbours keep their places.
                                character = charMapLoc.m_nCharIndex;

                                // Determine which texture this tile is on
                                int textureId = character / numCharsPerTex;

                                // Only process if tile is in this texture
                                if (textureId == curTexture)
                                {
                                    // Textures are always square powers of two
                                    int texSize = textureId == (numberOfTextures-1) ? texSizeLastTexture : maxTextureSize;
                                    // These must match the packing loop: the same texture size and
                                    // the same slot counts for that texture.
                                    int numTilesPerTexRow = texSize / borderedTileWidth;
                                    int numTilesPerTexColumn = texSize / borderedTileHeight;
                                    float widthInTextureCoords = ((float)borderedTileWidth) / texSize;
                                    float heightInTextureCoords = ((float)borderedTileHeight) / texSize;
                                    // UV span of the visible tile pixels, leaving out the border
                                    // on each side.
                                    float unBorderedTileWidth = ((float)tileWidth) / texSize;
                                    float unBorderedTileHeight = ((float)tileHeight) / texSize;
                                    // One texel in UV units, added to the slot origin to step past
                                    // the border.
                                    float texTileWidthInVertexUnits = 1.0f / texSize;

                                    // Work out the row/col for this character on its texture
                                    int charInThisTexture = character % numCharsPerTex;
                                    // texRow is the horizontal slot, which feeds u. texCol is the
                                    // vertical slot, which feeds v.
                                    int texRow = charInThisTexture % numTilesPerTexRow;
                                    int texCol = charInThisTexture / numTilesPerTexColumn;

                                    // For example, on a 256 texture with 18-pixel slots,
                                    // horizontal slot 2 gives uvu0 = 2*18/256 + 1/256 = 37/256, so
                                    // the tile covers u from 37/256 to 53/256.
                                    float uvu0 = ((float)texRow) * widthInTextureCoords + texTileWidthInVertexUnits;
                                    float uvv0 = ((float)texCol) * heightInTextureCoords + texTileWidthInVertexUnits;

                                    // Verts
                                    int vertOffset = vertices.Count;
                                    // A unit quad with v0 top-right, v1 bottom-right, v2 top-left
                                    // and v3 bottom-left, all at z 0.
                                    vertices.Add(new Vector3(xPos + offsetFactor, yPos + offsetFactor, zPos));
                                    vertices.Add(new Vector3(xPos + offsetFactor, yPos, zPos));
                                    vertices.Add(new Vector3(xPos, yPos + offsetFactor, zPos));
                                    vertices.Add(new Vector3(xPos, yPos, zPos));

                                    // UVs
                                    float xUv1;
                                    float xUv2;
                                    // Bit 0x1 swaps which end of the tile's u range goes to the
                                    // right-hand vertices, mirroring the tile left to right.
                                    if( (charMapLoc.m_nHardwareAttributes & 0x1) != 0 )
                                    {
                                        // Flip horizontally
                                        xUv1 = uvu0;
                                        xUv2 = uvu0 + unBorderedTileWidth;
                                    }
                                    else
                                    {
                                        xUv1 = uvu0 + unBorderedTileWidth;
                                        xUv2 = uvu0;
                                    }

                                    float yUv1;
                                    float yUv2;
                                    // Bit 0x2 swaps which end of the v range goes to the top
                                    // vertices, mirroring the tile top to bottom.
                                    if( (charMapLoc.m_nHardwareAttributes & 0x2) != 0 )
                                    {
                                        // Flip vertically
                                        yUv1 = uvv0;
                                        yUv2 = uvv0 + unBorderedTileHeight;
                                    }
                                    else
                                    {
                                        yUv1 = uvv0 + unBorderedTileHeight;
                                        yUv2 = uvv0;
                                    }

                                    // Same order as the vertices: the right vertices get xUv1 and
                                    // the left ones xUv2, while the top vertices get yUv2 and the
                                    // bottom ones yUv1.
                                    uvs.Add(new Vector2(xUv1, yUv2));
                                    uvs.Add(new Vector2(xUv1, yUv1));
                                    uvs.Add(new Vector2(xUv2, yUv2));
                                    uvs.Add(new Vector2(xUv2, yUv1));

                                    // Triangles
                                    triangles.Add(vertOffset);
                                    triangles.Add(vertOffset + 1);
                                    triangles.Add(vertOffset + 2);
                                    triangles.Add(vertOffset + 2);
                                    triangles.Add(vertOffset + 1);
                                    triangles.Add(vertOffset + 3);

                                    // A mesh is flushed at 65000 vertices, staying under the 65535
                                    // that Unity's default 16-bit index format can address. At
                                    // four vertices per quad, a full page holds 16250 tiles. The
                                    // next tiles start a new mesh with the same material index.
                                    if( vertices.Count >= 65000 )
                                    {
                                        Mesh mesh = new Mesh();
                                        mesh.hideFlags = HideFlags.DontSave;

                                        mesh.SetVertices(vertices);
                                        mesh.SetUVs(0, uvs);
                                        mesh.SetTriangles(triangles, 0);
                                        meshes.Add(mesh);
                                        materialIndices.Add(curTexture);

                                        vertices.Clear();
                                        uvs.Clear();
                                        triangles.Clear();                                    
                                    }
                                }
                            }

                            xPos += offsetFactor;
                        }

                        yPos += offsetFactor;
                    }

                    // Any quads left for this texture become one more mesh. A texture with no
                    // visible tiles in this frame adds none, so a frame whose tiles are all hidden
                    // has zero meshes.
                    if( vertices.Count > 0 )
                    {
                        Mesh mesh = new Mesh();
                        mesh.hideFlags = HideFlags.DontSave;

                        mesh.SetVertices(vertices);
                        mesh.SetUVs(0, uvs);
                        mesh.SetTriangles(triangles, 0);
                        meshes.Add(mesh);
                        materialIndices.Add(curTexture);

                        vertices.Clear();
                        uvs.Clear();
                        triangles.Clear();                        
                    }
                }

                // Replaces whatever arrays the frame held before.
                frame.Meshes = meshes.ToArray();
                frame.MaterialIndices = materialIndices.ToArray();
                // Overwritten for each frame, so the last frame in the pool decides the final
                // value.
                MeshPageCount = frame.Meshes.Length;
            }          
        }

        /// <summary>
        /// Returns null only when no SEQUENCES element was read. The index is not range-checked
        /// here, so an out-of-range index throws.
        /// </summary>
        public Sequence GetSequence( int index )
        {
			if (sequences != null)
			{
				return sequences[index];
			}
			return null;          
        }

        /// <summary>
        /// Linear search that returns the index of the first sequence whose name compares equal, or
        /// -1 if none does. A non-null string compared with a null name is never equal, so unnamed
        /// sequences never match. The name argument itself must not be null.
        /// </summary>
        public int GetSequence( string name )
        {
            for (int iSeq = 0; iSeq < numberOfSequences; iSeq++)
            {
                if (name.CompareTo(sequences[iSeq].Name) == 0)
                {
                    return iSeq;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns null for an ID that no FRAME element declared.
        /// </summary>
        public Frame GetFrameFromID(uint frameID)
        {
            Frame frame = null;
            framePoolDictionary.TryGetValue(frameID, out frame);
            return frame;
        }

        /// <summary>
        /// Looks up by position in file order, which need not match FrameID.
        /// </summary>
        public Frame GetFrame( uint frameIndex )
        {
            return framePool[frameIndex];
        }

        /// <summary>
        /// Copies row paletteIndexSource of another palette texture into row paletteIndexDest of
        /// this one, and only when both widths match. It needs texturePalette, which only format-3
        /// models create.
        /// </summary>
        public void SetPalette(Texture2D texturePaletteSource, int paletteIndexSource, int paletteIndexDest)
        {
            // We can start sharing palettes if the texture dimensions are thge same
            if (texturePaletteSource.width == texturePalette.width)
            {
                // GetPixels32 returns the pixels row by row, so row r of the source starts at r
                // times its width.
                Color32[] paletteSrc = texturePaletteSource.GetPixels32();

                // Colours in the palette
                Color32[] paletteDest = new Color32[texturePalette.width];

                // Copy the colours from the source to dest palette
                for (int i = 0; i < texturePalette.width; i++)
                {
                    paletteDest[i] = paletteSrc[(paletteIndexSource * texturePaletteSource.width) + i];
                }
                // Writes the single destination row at y = paletteIndexDest, then Apply uploads
                // the change.
                texturePalette.SetPixels32(0, paletteIndexDest, texturePalette.width, 1, paletteDest);
                texturePalette.Apply(false);
            }
        }

		/// <summary>
		/// Colours in the order the PE elements gave them, with a fixed capacity of 256.
		/// </summary>
		public class Palette
		{
            private uint[] colours;
            private uint numberOfColours;

            public uint NumberOfColours
            {
                get
                {
                    return numberOfColours;
                }
            }
			
            public Palette()
			{
                numberOfColours = 0;
                // The storage is fixed at 256 entries. numberOfColours counts the filled entries.
                colours = new uint[256];
			}

            public void AddColour(uint colour)
			{
                // Stores at the current count and then increases it, so a 257th call indexes past
                // the array.
                colours[numberOfColours++] = colour;
			}

            /// <summary>
            /// The index is checked against the 256-entry array, not the colour count, so entries
            /// never filled read as zero.
            /// </summary>
            public uint GetColour( uint index )
            {
                return colours[index];
            }
		}

		/// <summary>
		/// One drawable image made of a tile map. CreateMesh gives it meshes and material indices,
		/// and DATA_POINT elements give it data points.
		/// </summary>
		public class Frame
		{
            private List<DataPoint> dataPoints;
            /// <summary>
            /// The list is created on the first data point, so a frame without DATA_POINT elements
            /// keeps it null.
            /// </summary>
            public void AddDataPoint(DataPoint datapoint)
			{
                if (dataPoints == null)
                {
                    dataPoints = new List<DataPoint>();
                }
                dataPoints.Add(datapoint);
			}

            public Mesh[] Meshes
            {
                get
                {
                    return meshes;
                }
                set
                {
                    meshes = value;
                }

            }

            public int[] MaterialIndices
            {
                get
                {
                    return materialIndices;
                }
                set
                {
                    materialIndices = value;
                }
            }

            /// <summary>
            /// Length of the array CreateMesh assigned, which happens for every pooled frame during
            /// construction.
            /// </summary>
            public int MeshCount
            {
                get
                {
                    return meshes.Length;
                }
            }

            /// <summary>
            /// Null when SetData never ran or the size in tiles came out as zero.
            /// </summary>
            public TileMap tileMap;
            private Mesh[] meshes;
            private int[] materialIndices;

            public Frame()
			{
                m_uWidth = 0;
                m_uHeight = 0;
                m_centrePointX = 0;
                m_centrePointY = 0;
                m_uFrameID = 0;
			}

			/// <summary>
			/// Ceiling division of the pixel size by the tile size. For example, 40 by 20 pixels
			/// with 16-pixel tiles gives a 3 by 2 tile map.
			/// </summary>
			public void SetData( byte[] data, int tileWidth, int tileHeight )
			{
                uint width = (m_uWidth + (uint)tileWidth - 1) / (uint)tileWidth;
                uint height = (m_uHeight + (uint)tileHeight - 1) / (uint)tileHeight;

                // A zero width or height in tiles leaves tileMap null.
                if (width != 0 && height != 0)
                {
                    tileMap = new TileMap(width, height, data);
                }
			}

            public uint FrameID
            {
                get
                {
                    return m_uFrameID;
                }
                set
                {
                    m_uFrameID = value;
                }
            }

            public uint Width
            {
                get
                {
                    return m_uWidth;
                }
                set
                {
                    m_uWidth = value;
                }
            }


            public uint Height
            {
                get
                {
                    return m_uHeight;
                }
                set
                {
                    m_uHeight = value;
                }
            }


            public int CentrePointX
            {
                get
                {
                    return m_centrePointX;
                }
                set
                {
                    m_centrePointX = value;
                }
            }


            public int CentrePointY
            {
                get
                {
                    return m_centrePointY;
                }
                set
                {
                    m_centrePointY = value;
                }
            }

            public class TileMap
            {                
                public CharMapLocation[] charMapLocation;
                private uint m_uWidth;
                private uint m_uHeight;

                /// <summary>
                /// Reads an eight-byte header, then 16 bytes per location as four big-endian 32-bit
                /// values: character index, palette index, hardware attributes and attributes. A 3
                /// by 2 map reads 8 + 96 = 104 bytes.
                /// </summary>
                public TileMap(uint width, uint height, Byte[] data)
                {
                    uint i = 0;
                    int uncompressedLen = data[i++] << 24 |
                        data[i++] << 16 |
                        data[i++] << 8;
                    // Used to indicate what type of compression was used.                       
                    int fixedValue = data[i++];
                    int dataPointsOffset = data[i++] << 24 |
                        data[i++] << 16 |
                        data[i++] << 8;
                       
                    int dataPointsCount = data[i++];

                    m_uWidth = width;
                    m_uHeight = height;

                    // Row-major, width entries per row, the same layout CreateMesh uses when
                    // indexing.
                    charMapLocation = new CharMapLocation[width * height];

                    uint numCharMapLocs = m_uWidth * m_uHeight;
                    for (uint iCharMap = 0; iCharMap < numCharMapLocs; iCharMap++)
                    {                       
                        charMapLocation[iCharMap] = new CharMapLocation();

						CharMapLocation charMapLoc = charMapLocation[iCharMap];
						// Big-endian assembly. For example, bytes 00 00 01 2C give character index
						// 300, which CreateMesh divides by the tiles per texture to find the
						// texture.
						charMapLoc.m_nCharIndex = (data[i++] << 24);
                        charMapLoc.m_nCharIndex |= (data[i++] << 16);
                        charMapLoc.m_nCharIndex |= (data[i++] << 8);
                        charMapLoc.m_nCharIndex |= (data[i++]);

						charMapLoc.m_nPaletteIndex = (data[i++] << 24);
						charMapLoc.m_nPaletteIndex |= (data[i++] << 16);
						charMapLoc.m_nPaletteIndex |= (data[i++] << 8);
						charMapLoc.m_nPaletteIndex |= (data[i++]);

						// CreateMesh reads bits 0x1 and 0x2 of this value to flip the tile and bit
						// 0x4 to hide it.
						charMapLoc.m_nHardwareAttributes = (data[i++] << 24);
						charMapLoc.m_nHardwareAttributes |= (data[i++] << 16);
						charMapLoc.m_nHardwareAttributes |= (data[i++] << 8);
						charMapLoc.m_nHardwareAttributes |= (data[i++]);

						charMapLoc.m_nAttributes = (data[i++] << 24);
						charMapLoc.m_nAttributes |= (data[i++] << 16);
						charMapLoc.m_nAttributes |= (data[i++] << 8);
                        charMapLoc.m_nAttributes |= (data[i++]);
                    }
                }

                /// <summary>
                /// One tile-map entry. All four values are zero until TileMap fills them from the
                /// frame data.
                /// </summary>
                public class CharMapLocation
                {
                    public int m_nCharIndex;
                    public int m_nPaletteIndex;
                    public int m_nHardwareAttributes;
                    public int m_nAttributes;
                    public CharMapLocation()
                    {
                        m_nCharIndex = 0;
                        m_nPaletteIndex = 0;
                        m_nHardwareAttributes = 0;
                        m_nAttributes = 0;
                    }
                }
            }          

            /// <summary>
            /// Position and type from a DATA_POINT element, fixed at construction. Absent
            /// attributes arrive as zero.
            /// </summary>
            public class DataPoint
            {
                int x;
                int y;
                int type;

                public DataPoint(int x, int y, int type)
                {
                    this.x = x;
                    this.y = y;
                    this.type = type;
                }

                public int X
                {
                    get
                    {
                        return x;
                    }
                }

                public int Y
                {
                    get
                    {
                        return y;
                    }                
                }

                public int Type
                {
                    get
                    {
                        return type;
                    }
                }
            }

            private uint m_uFrameID;
            private uint m_uWidth;
            private uint m_uHeight;
            private int m_centrePointX;
            private int m_centrePointY;
        }

		public class Sequence
		{
            /// <summary>
            /// Null when NumberOfCells was zero or absent. Otherwise it has exactly that many
            /// slots, filled by CELL elements in order.
            /// </summary>
            public Cell[] cells;
            private string name;
            private float animationFrequency;
            /// <summary>
            /// Starts at zero and is only stored and returned here.
            /// </summary>
            private int currentCellIndex;
            public float AnimationFrequency
            {
                get
                {
                    return animationFrequency;
                }
                set
                {
                    animationFrequency = value;
                }
            }

            /// <summary>
            /// Plain stored value with no range check against the cells array.
            /// </summary>
            public int CurrentCellIndex
            {
                get
                {
                    return currentCellIndex;
                }
                set
                {
                    currentCellIndex = value;
                }                
            }

            public string Name
            {
                get
                {
                    return name;
                }
                set
                {
                    name = value;
                }
            }
            /// <summary>
            /// A new sequence has no cells array until its NumberOfCells attribute is read.
            /// </summary>
            public Sequence()
			{                
				currentCellIndex = 0;
			}

			/// <summary>
			/// A frame ID plus a centre point. Any coordinate the CELL leaves out is copied from
			/// the frame while parsing, so later changes to the frame's centre point do not reach
			/// the cell.
			/// </summary>
			public class Cell
            {
                private uint frameID;
                private int m_centrePointX;
                private int m_centrePointY;

                /// <summary>
                /// Refers to a frame by FrameID, not by its pool index, and is resolved through
                /// GetFrameFromID.
                /// </summary>
                public uint FrameID
                {
                    get
                    {
                        return frameID;
                    }
                    set
                    {
                        frameID = value;
                    }
                }
                                
                public int CentrePointX
                {
                    get
                    {
                        return m_centrePointX;
                    }
                    set
                    {                   
                        m_centrePointX = value;
                    }
                }

                public int CentrePointY
                {
                    get
                    {
                        return m_centrePointY;
                    }
                    set
                    {                   
                        m_centrePointY = value;
                    }
                }
            }
		}
    }
}
/// \}
/// @}
