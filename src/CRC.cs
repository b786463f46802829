using System;
using System.IO;

/// <summary>
/// This class makes it easier to calculate CRC32 and CRC16- checksums  
/// </summary>
public class CRC
{
    #region CRC algorithms predefined values 
    public enum CRCalgorithm
    {
        CRC8,
        CRC8_reversed,
        CRC16,
        CRC16_arc,
        CRC16_reversed,
        CRC16_lha,
        CRC16_ccitt,
        CRC16_kermit,
        CRC16_ccitt_29B1,
        CRC16_ccitt_reversed,
        CRC16_zmodem,
        CRC16_ISO_13239,
        CRC24,
        CRC32,
        CRC32_reversed,
        CRC32_bzip2,
        CRC32_jamcrc,
        CRC_custom,  // works with InitCustom function
        CRC_custom2, // works with InitCustom function
        CRC_custom3  // ISO 13239
    };
    #endregion

    #region Init a settings for CRC calculation
    /// <summary>
    /// Leaves UsedAlgorithm and the ccitt and iso_13239 objects as they are; Init or InitCustom
    /// sets those.
    /// </summary>
    private void CleanUp()
    {
        cm_width = 0;
        cm_poly = 0;
        cm_init = 0;
        cm_refin = true;
        cm_refout = true;
        cm_xorout = 0;
        cm_reg = 0;
        bCcittIsUsed = false;
    }

    /// <summary>
    /// Initializes the CRC object and show what CRC will be generated if a file or another stream will be read.
    /// If none explicit CRC function specified, standard CRC-32 generator is set.
    /// </summary>
    public CRC()
    {
        CleanUp();
        Init(CRCalgorithm.CRC32);
    }

    /// <summary>
    /// Initializes the CRC object and show what CRC will be generated if a file or another stream will be read.
    /// If none explicit CRC function specified, standard CRC-32 generator is set.
    /// </summary>
    public CRC(CRCalgorithm a)
    {
        Init(a);
    }

    /// <summary>
    /// When true, crcNext and crc use the ccitt object and ignore the cm_* fields.
    /// </summary>
    bool bCcittIsUsed = false;
    private CRCalgorithm UsedAlgorithm = CRCalgorithm.CRC32;
    // External object to filling CRC values for CCITT algorithms
    private CRC_CCITT ccitt = new CRC_CCITT();
    private ISO_13239 iso_13239 = new ISO_13239();
    private bool cm_refin = true;
    private bool cm_refout = true;
    private int cm_width = 0;
    private uint cm_poly = 0;
    private uint cm_init = 0;
    private uint cm_xorout = 0;
    private uint cm_reg = 0;

    /// <summary>
    /// Inits the custom.
    /// </summary>
    /// <param name="variant">1 - for CCITT, 2 - for simple & fast, 3 - for ISO 13239 like algorithms. Other values are invalid.</param>
    /// <param name="width">The width.</param>
    /// <param name="poly">The poly.</param>
    /// <param name="reflectIn">if set to <c>true</c> [reflect in].</param>
    /// <param name="reflectOut">if set to <c>true</c> [reflect out].</param>
    /// <param name="xoroutMask">The xorout mask.</param>
    /// <param name="InitValue">The init value.</param>
    /// <exception cref="System.Exception">variant can be only 1, 2 or 3</exception>
    public void InitCustom(
        int variant,
        int width,
        uint poly,
        bool reflectIn,
        bool reflectOut,
        uint xoroutMask,
        uint InitValue
        )
    {
        // Checked before CleanUp, so a bad variant leaves the current setup untouched.
        if ((variant != 1) && (variant != 2) && (variant != 3))
        {
            throw (new Exception("variant can be only 1, 2 or 3"));
        }

        // Clears bCcittIsUsed and the cm_* fields so no setting of the previous algorithm leaks
        // into the new one.
        CleanUp();
        if (variant == 1)
        {
            UsedAlgorithm = CRCalgorithm.CRC_custom;

            // The start value here is an augmented register value; see CRC_CCITT.
            ccitt.Init(width, poly, reflectIn, reflectOut, xoroutMask, InitValue);

            bCcittIsUsed = true;
        }

        if (variant == 2)
        {
            bCcittIsUsed = false;
            UsedAlgorithm = CRCalgorithm.CRC_custom2;
            // The direct loop in crcNext accepts widths from 8 to 32 only.
            cm_width = width;
            cm_poly = poly;
            cm_init = InitValue;
            cm_refin = reflectIn;
            cm_refout = reflectOut;
            cm_xorout = xoroutMask;
            cm_reg = cm_init;
        }

        if (variant == 3)
        {
            bCcittIsUsed = false;
            UsedAlgorithm = CRCalgorithm.CRC_custom3;
            // The poly goes to a right-shifting register, so it is given bit-reversed.
            iso_13239.InitCustom(width, poly, reflectIn, reflectOut, xoroutMask, InitValue);
        }
    }

    /// <summary>
    /// Inits the specified CRC algorithm alias
    /// </summary>
    /// <param name="a">Alias of CRC algorithm to use.</param>
    public void Init(CRCalgorithm a)
    {
        // Resets state first, so calling Init with the same algorithm also restarts a running
        // computation; there is no other reset.
        CleanUp();

        // The custom aliases have no fixed parameters and are reached only through InitCustom.
        if (a == CRCalgorithm.CRC_custom)
        {
            throw (new Exception("The CRCalgorithm.CRC_custom value can not be used in this function"));
        }

        if (a == CRCalgorithm.CRC_custom2)
        {
            throw (new Exception("The CRCalgorithm.CRC_custom2 value can not be used in this function"));
        }
      
        if (a == CRCalgorithm.CRC_custom3)
        {
            throw (new Exception("The CRCalgorithm.CRC_custom3 value can not be used in this function"));
        }

        UsedAlgorithm = a;
        bCcittIsUsed = false;
        switch (a)
        {
            case CRCalgorithm.CRC16_ccitt_29B1:
                cm_width = 16;
                cm_poly = 0x1021;
                cm_init = 0xffff;
                cm_refin = false;
                cm_refout = false;
                cm_xorout = 0x0000;
                // Each preset loads the register with its start value, which is what restarts the
                // computation.
                cm_reg = cm_init;
                break;
            case CRCalgorithm.CRC8:
                cm_width = 8;
                cm_poly = 0x07;
                cm_init = 0x00;
                cm_refin = false;
                cm_refout = false;
                cm_xorout = 0x00;
                cm_reg = cm_init;
                break;
            case CRCalgorithm.CRC8_reversed:
                cm_width = 8;
                cm_poly = 0xE0;
                cm_init = 0x00;
                cm_refin = true;
                cm_refout = true;
                cm_xorout = 0x00;
                cm_reg = cm_init;
                break;
            case CRCalgorithm.CRC32_reversed:
                cm_width = 32;
                cm_poly = 0xEDB88320;
                cm_init = 0xFFFFFFFF;
                cm_refin = false;
                cm_refout = false;
                cm_xorout = 0xFFFFFFFF;
                cm_reg = cm_init;
                break;
            case CRCalgorithm.CRC32:
                cm_width = 32;
                cm_poly = 0x04C11DB7;
                cm_init = 0xFFFFFFFF;
                cm_refin = true;
                cm_refout = true;
                cm_xorout = 0xFFFFFFFF;
                cm_reg = cm_init;
                break;
            case CRCalgorithm.CRC32_bzip2:
                cm_width = 32;
                cm_poly = 0x04C11DB7;
                cm_init = 0xFFFFFFFF;
                cm_refin = false;
                cm_refout = false;
                cm_xorout = 0xFFFFFFFF;
                cm_reg = cm_init;
                break;
            case CRCalgorithm.CRC32_jamcrc:
                cm_width = 32;
                cm_poly = 0x04C11DB7;
                cm_init = 0xFFFFFFFF;
                cm_refin = true;
                cm_refout = true;
                cm_xorout = 0x00000000;
                cm_reg = cm_init;
                break;
            case CRCalgorithm.CRC16_arc:
                cm_width = 16;
                cm_poly = 0x8005;
                cm_init = 0x0000;
                cm_refin = true;
                cm_refout = true;
                cm_xorout = 0x0000;
                cm_reg = cm_init;
                break;
            case CRCalgorithm.CRC16:
                cm_width = 16;
                cm_poly = 0x8005;
                cm_init = 0x0000;
                cm_refin = false;
                cm_refout = false;
                cm_xorout = 0x0000;
                cm_reg = cm_init;
                break;
            case CRCalgorithm.CRC16_reversed:
                cm_width = 16;
                cm_poly = 0xA001;
                cm_init = 0x0000;
                cm_refin = true;
                cm_refout = true;
                cm_xorout = 0x0000;
                cm_reg = cm_init;
                break;
            case CRCalgorithm.CRC16_lha:
                cm_width = 16;
                cm_poly = 0x4003;
                cm_init = 0x0000;
                cm_refin = true;
                cm_refout = true;
                cm_xorout = 0x0000;
                cm_reg = cm_init;
                break;
            case CRCalgorithm.CRC24:
                cm_width = 24;
                // The polynomial carries the x^24 bit; the width mask after each step removes it,
                // so only 0x864CFB acts on the register.
                cm_poly = 0x1864CFB;
                cm_init = 0xB704CE;
                cm_refin = false;
                cm_refout = false;
                cm_xorout = 0x000000;
                cm_reg = cm_init;
                break;
            case CRCalgorithm.CRC16_zmodem:
                bCcittIsUsed = true;
                ccitt.Init(16, 0x1021, false, false, 0, 0);
                break;
            case CRCalgorithm.CRC16_kermit:
                bCcittIsUsed = true;
                ccitt.Init(16, 0x1021, true, true, 0, 0);
                break;
            case CRCalgorithm.CRC16_ccitt:
                bCcittIsUsed = true;
                // The parameterless Init gives poly 0x1021 with an augmented start of 0xFFFF.
                ccitt.Init();
                break;
            case CRCalgorithm.CRC16_ccitt_reversed:
                bCcittIsUsed = true;
                ccitt.Init(16, 0x8408, true, true, 0, 0);
                break;
            case CRCalgorithm.CRC16_ISO_13239:
                bCcittIsUsed = false;
                iso_13239.Init();
                break;
            default:
                break;
        }
    }
    #endregion

    #region CRC calculation functions
    private uint crcBitmask(int offset)
    {
        return (uint)1 << offset;
    }

    public void crcNext(byte ch)
    {
        // Routing order is the ISO preset, then the CCITT object, then the third custom variant;
        // only what falls through uses the cm_* fields.
        if (UsedAlgorithm == CRCalgorithm.CRC16_ISO_13239)
        {
            iso_13239.crcNext(ch);
            return;
        }

        if (bCcittIsUsed)
        {
            ccitt.ProceedOneByte(ch);
            return;
        }

        if (UsedAlgorithm == CRCalgorithm.CRC_custom3)
        {
            iso_13239.crcNext(ch);
            return;
        }


        int t;
        uint data;
        data = ch;
        uint BitMask;

        BitMask = crcBitmask(this.cm_width - 1);
        if (this.cm_refin)
        {
            data = crcReflect(data, 8);
        }
        // Aligns the byte with the top 8 bits of the width-bit register: width 16 shifts it by 8,
        // width 32 by 24. This needs 8 <= width <= 32, since a smaller width gives a negative
        // shift count.
        this.cm_reg ^= data << (this.cm_width - 8);
        for (t = 0; t < 8; t++)
        {
            // The top bit is tested before the shift, which would push it out.
            if ((this.cm_reg & BitMask) != 0)
            {
                this.cm_reg = (this.cm_reg << 1) ^ this.cm_poly;
            }
            else
            {
                this.cm_reg <<= 1;
            }
            // Drops bits shifted above the width; without this, a width below 32 would keep
            // growing and break the top-bit test.
            this.cm_reg &= this.crcWideMask();
        }
    }
    #endregion

    /// <summary>
    /// Gets the crc of already proceeded data.
    /// </summary>
    /// <value>The crc.</value>
    public uint crc
    {
        get
        {
            // The ISO preset is answered before bCcittIsUsed is looked at.
            if (UsedAlgorithm == CRCalgorithm.CRC16_ISO_13239)
            {
                return(iso_13239.crc);
            }

            uint u;
            if (bCcittIsUsed)
            {
                u = ccitt.crc;
            }
            else
            {
                if (this.cm_refout)
                {
                    u = this.cm_xorout ^ crcReflect(this.cm_reg, this.cm_width);
                }
                else
                {
                    u = this.cm_xorout ^ this.cm_reg;
                }
            }

            // For the third custom variant, the value computed above is discarded and the
            // ISO_13239 result is returned.
            if (UsedAlgorithm == CRCalgorithm.CRC_custom3)
            {
                u = iso_13239.crc;
            }

            return u;
        }
    }

    #region CRC code
    private uint crcWideMask()
    {
        // All-ones mask of width bits, built in two steps because 1u << 32 wraps the shift count
        // to 0 in C#. Width 16 gives 0xFFFF and width 32 gives 0xFFFFFFFF.
        return ((((uint)1 << (this.cm_width - 1)) - 1) << 1) | 1;
    }

    /// <summary>
    /// Only the low b bits are reversed and higher bits pass through: crcReflect(0x1234, 8) gives
    /// 0x122C.
    /// </summary>
    private uint crcReflect(uint v, int b)
    {
        int t;
        uint v2;
        v2 = v;
        for (t = 0; t < b; t++)
        {
            if ((v2 & 1) != 0)
            {
                v |= this.crcBitmask(b - 1 - t);
            }
            else
            {
                v &= ~this.crcBitmask(b - 1 - t);
            }
            v2 >>= 1;
        }
        return v;
    }

    /// <summary>
    /// Returns file CRC for specified file
    /// </summary>
    /// <param name="FileName">File name of file to return CRC for</param>
    /// <returns>Result CRC depends on which CRC generator function was used (CRC32 is used by default)</returns>
    public uint GetFileCrc(string FileName)
    {
        uint res;
        // FileMode.Open needs an existing file and never creates one.
        FileStream stream = new FileStream(FileName, FileMode.Open, FileAccess.Read);
        BinaryReader binaryReader = new BinaryReader(stream);
        res = GetStreamCrc(binaryReader);
        stream.Close();
        binaryReader.Close();
        return res;
    }

    /// <summary>
    /// Gets the stream CRC for data in specified BinaryReader class instance
    /// </summary>
    /// <param name="binaryReader">Stream binaryReader for which CRC will be calculated</param>
    /// <returns>Result CRC depends on which CRC generator function was used (CRC32 is used by default)</returns>
    public uint GetStreamCrc(BinaryReader binaryReader)
    {
        try
        {
            while (true) // Read the stream until it is over
            {
                // End of data is detected only by EndOfStreamException; any other read error
                // propagates. The result continues from whatever state this object already holds,
                // so call Init between independent streams.
                this.crcNext(binaryReader.ReadByte());
            }
        }
        catch (EndOfStreamException)
        {
        }
        return this.crc;
    }

    /// <summary>
    /// Gets the stream CRC for data in specified Stream class instance
    /// </summary>
    /// <param name="stream">Stream for which CRC will be calculated</param>
    /// <returns>Result CRC depends on which CRC generator function was used (CRC32 is used by default)</returns>
    public uint GetStreamCrc(Stream stream)
    {
        while (true) // Read the stream until it is over
        {
            // ReadByte returns 0 to 255, or -1 at the end, so the cast keeps the value.
            int b = stream.ReadByte();
            if (b == -1)
                break;
            this.crcNext((byte)b);
        }
        return this.crc;
    }

    #endregion
};


/// <summary>
/// Additional algorithms calculator.
/// </summary>
class ISO_13239
{
    private int cm_width = 0;
    private uint cm_poly = 0;
    private uint cm_init = 0;
    private uint cm_xorout = 0;
    private uint cm_reg = 0;
    bool cm_refin = true;
    bool cm_refout = true;

    #region CRC code
    static uint crcBitmask(int offset)
    {
        return (uint)1 << offset;
    }

    static uint crcReflect(uint v, int b)
    {
        int t;
        uint v2;
        v2 = v;
        for (t = 0; t < b; t++)
        {
            if ((v2 & 1) != 0)
            {
                v |= crcBitmask(b - 1 - t);
            }
            else
            {
                v &= ~crcBitmask(b - 1 - t);
            }
            v2 >>= 1;
        }
        return v;
    }

    uint crcWideMask(int width)
    {
        return ((((uint)1 << (width - 1)) - 1) << 1) | 1;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ISO_13239"/> class.
    /// </summary>
    public ISO_13239()
    {
        Init();
    }

    private void InitISO_13239()
    {
        // ISO 13239 preset: bit-reversed 0x1021 polynomial, start 0xFFFF, final XOR 0xFFFF. No
        // reflection flags are set because the right-shifting loop already takes each byte LSB
        // first.
        InitCustom(16, 0x8408, false, false, 0xFFFF, 0xFFFF);
    }

    /// <summary>
    /// Inits the writable variables with predefined variant for other CRC algorithm variant.
    /// </summary>
    /// <param name="width">The width.</param>
    /// <param name="poly">The poly.</param>
    /// <param name="reflectIn">if set to <c>true</c> [reflect in].</param>
    /// <param name="reflectOut">if set to <c>true</c> [reflect out].</param>
    /// <param name="xoroutMask">The xorout mask.</param>
    /// <param name="InitValue">The init value.</param>
    public void InitCustom(
        int width,
        uint poly,
        bool reflectIn,
        bool reflectOut,
        uint xoroutMask,
        uint InitValue
        )
    {
        cm_width = width;
        cm_poly = poly;
        // Masked so a start value wider than the register leaves no stray high bits, e.g. 0x1FFFF
        // at width 16 starts at 0xFFFF.
        cm_init = (InitValue & crcWideMask(width));
        cm_refin = reflectIn;
        cm_refout = reflectOut;
        cm_xorout = xoroutMask;
        cm_reg = cm_init;
    }

    /// <summary>
    /// Inits writable variables for further CRC processing.
    /// </summary>
    public void Init()
    {
        // Reloads the preset, which also resets the register so the object can be reused.
        InitISO_13239();
    }

    /// <summary>
    /// CRCs the next.
    /// </summary>
    /// <param name="ch">The ch.</param>
    public void crcNext(byte ch)
    {
        if (cm_refin)
        {
            // Reflecting 8 bits keeps the value within a byte, so the cast loses nothing.
            ch = (byte)crcReflect(ch, 8);
        }
        // The register shifts right, so the byte enters at the low end and the polynomial is given
        // bit-reversed, 0x8408 for 0x1021.
        cm_reg ^= ch;
        for (int t = 0; t < 8; t++)
        {
            if ((cm_reg & 1) != 0)
            {
                cm_reg = (cm_reg >> 1) ^ cm_poly;
            }
            else
            {
                cm_reg >>= 1;
            }
        }
    }
    #endregion

    /// <summary>
    /// Gets the crc of already proceeded data.
    /// </summary>
    /// <value>The crc.</value>
    public uint crc
    {
        get
        {
            uint u;
            if (cm_refout)
            {
                u = cm_xorout ^ crcReflect(cm_reg, cm_width);
            }
            else
            {
                u = cm_xorout ^ cm_reg;
            }
            // Trims an xorout wider than width; the right-shifting loop itself never sets bits
            // above it.
            u &= crcWideMask(cm_width);
            return u;
        }
    }

    #region CRC code


    /// <summary>
    /// Gets the stream CRC for data in specified BinaryReader class instance
    /// </summary>
    /// <param name="binaryReader">Stream binaryReader for which CRC will be calculated</param>
    /// <returns>Result CRC depends on which CRC generator function was used (CRC32 is used by default)</returns>
    public uint GetStreamCrc(BinaryReader binaryReader)
    {
        try
        {
            while (true) // Read the stream until it is over
            {
                crcNext(binaryReader.ReadByte());
            }
        }
        catch (EndOfStreamException)
        {
        }
        return crc;
    }

    /// <summary>
    /// Gets the stream CRC for data in specified Stream class instance
    /// </summary>
    /// <param name="stream">Stream for which CRC will be calculated</param>
    /// <returns>Result CRC depends on which CRC generator function was used (CRC32 is used by default)</returns>
    public uint GetStreamCrc(Stream stream)
    {
        while (true) // Read the stream until it is over
        {
            int b = stream.ReadByte();
            if (b == -1)
                break;
            this.crcNext((byte)b);
        }
        return this.crc;
    }

    #endregion
};

/// <summary>
/// Shift-in CRC: message bits enter at the low end of the register, and the getter appends width
/// zero bits. The start value is therefore an augmented register value. In general it does not
/// match cm_init of the direct loop in CRC, though a zero start value gives the same result in
/// both.
/// </summary>
class CRC_CCITT
{
    int _width;
    uint _poly;
    uint _crc;
    uint _crcInit;
    bool _reflectIn;
    bool _reflectOut;
    uint _cm_xorout;

    /// <summary>
    /// Reflects the specified v.
    /// </summary>
    /// <param name="v">The v.</param>
    /// <param name="b">The bits to reflect.</param>
    /// <returns></returns>
    public uint Reflect(uint v, int b)
    {
        int t;
        uint v2;
        v2 = v;
        for (t = 0; t < b; t++)
        {
            if ((v2 & 1) != 0)
            {
                v |= Bitmask(b - 1 - t);
            }
            else
            {
                v &= ~Bitmask(b - 1 - t);
            }
            v2 >>= 1;
        }
        return v;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CRC_CCITT"/> class.
    /// </summary>
    public CRC_CCITT()
    {
    }

    /// <summary>
    /// Initializes with the specified parameters.
    /// </summary>
    /// <param name="width">The width.</param>
    /// <param name="poly">The poly.</param>
    /// <param name="reflectIn">if set to <c>true</c> [reflect in].</param>
    /// <param name="reflectOut">if set to <c>true</c> [reflect out].</param>
    /// <param name="cm_xorout">The cm_xorout (numeric) value.</param>
    /// <param name="cmInit">The cm_init value.</param>
    public void Init(int width, uint poly, bool reflectIn, bool reflectOut, uint cm_xorout, uint cmInit)
    {
        this._width = width;
        this._poly = poly;
        this._reflectIn = reflectIn;
        this._reflectOut = reflectOut;
        this._cm_xorout = cm_xorout;
        this._crc = cmInit;
        this._crcInit = cmInit;
    }

    /// <summary>
    /// Initializes this instance.
    /// </summary>
    public void Init()
    {
        Init(16, 0x1021, false, false, 0, 0xffff);
    }

    #region Functions that do all the work in CRC calculation
    uint WideMask(int width)
    {
        return (((uint)1 << (width - 1)) - 1) << 1 | 1;
    }

    uint Bitmask(int offset)
    {
        return (uint)(1 << offset);
    }


    private uint OneByte(uint startcrc, byte b, int bits)
    {
        uint hibit = Bitmask(this._width - 1);

        uint data;
        data = b;
        if (_reflectIn)
        {
            data = Reflect(data, 8);
        }

        for (int i = 0; i < bits; i++)
        {
            // The top bit is saved before the shift moves it out; it decides the polynomial XOR.
            uint ch = (startcrc & hibit);
            startcrc <<= 1;
            // Takes data bits from bit bits-1 down to 0, so a full byte enters MSB first, or LSB
            // first after reflection.
            uint bit = data & Bitmask(bits - 1 - i);
            if (bit != 0)
                bit = 1;
            startcrc |= bit;
            if (ch != 0) startcrc ^= _poly;
            // Keeps the register at width bits after the shift and OR.
            startcrc &= WideMask(_width);
        }
        return startcrc;
    }
    #endregion

    /// <summary>
    /// Gets the crc.
    /// </summary>
    /// <value>
    /// The crc.
    /// </value>
    public uint crc
    {
        get
        {
            int width = _width;
            uint rslt = _crc;
            int i;
            // Feeds width zero bits through a copy of the register, the augmentation step of this
            // shift-in form, so every message bit has passed the polynomial. For width 16 this is
            // two zero bytes; for width 12 it is one zero byte, then 4 zero bits. _crc is left
            // untouched, so more bytes can follow after a read.
            for (i = 0; i < width / 8; i++)
            {
                rslt = OneByte(rslt, 0, 8);
            }
            if ((width % 8) != 0)
            {
                rslt = OneByte(rslt, 0, (width % 8));
            }

            if (_reflectOut)
            {
                rslt = (this._cm_xorout ^ Reflect(rslt, this._width));
            }
            else
            {
                rslt = (this._cm_xorout ^ rslt);
            }
            
            return rslt;
        }
    }

    /// <summary>
    /// Proceeds the one byte.
    /// </summary>
    /// <param name="b">The b.</param>
    public void ProceedOneByte(byte b)
    {
        this._crc = 
            OneByte(_crc, b, 8);
    }

}
