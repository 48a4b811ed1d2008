// Stand-in for the NetCDFInterop layer of the SDSLite (Scientific DataSet) library, which the
// NuGet registry here does not serve. It declares only the calls that src/frmKDF_LM.cs and
// src/NetCDF.cs make and hands each one on to the netCDF C library (Debian's libnetcdf-dev).
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace NetCDFInterop
{
    /// <summary>External types of the netCDF C library (nc_type), with its numeric values.</summary>
    public enum NcType
    {
        NC_BYTE = 1, NC_CHAR = 2, NC_SHORT = 3, NC_INT = 4, NC_FLOAT = 5, NC_DOUBLE = 6,
        NC_UBYTE = 7, NC_USHORT = 8, NC_UINT = 9, NC_INT64 = 10, NC_UINT64 = 11, NC_STRING = 12
    }

    /// <summary>Mode flags of nc_create and nc_open, with the C library's values.</summary>
    [Flags]
    public enum CreateMode
    {
        /// <summary>
        /// Only NC_64BIT_OFFSET is named in this stub, whereas the SDSLite CreateMode enum also
        /// names the other modes, such as NC_NOWRITE and NC_CLOBBER (both 0: open read-only, create
        /// over an existing file) and NC_NETCDF4, so here 0 has to be passed as a bare number.
        /// </summary>
        NC_64BIT_OFFSET = 0x0200
    }

    public static class NetCDF
    {
        private const string lib = "netcdf";

        public const int NC_GLOBAL = -1;
        public const int NC_MAX_NAME = 256;

        [DllImport(lib)] public static extern int nc_open(string path, CreateMode mode, out int ncidp);
        [DllImport(lib)] public static extern int nc_create(string path, CreateMode cmode, out int ncidp);
        [DllImport(lib)] public static extern int nc_close(int ncid);
        [DllImport(lib)] public static extern int nc_redef(int ncid);
        [DllImport(lib)] public static extern int nc_enddef(int ncid);

        [DllImport(lib)] public static extern int nc_inq(int ncid, out int ndims, out int nvars, out int ngatts, out int unlimdimid);
        [DllImport(lib)] public static extern int nc_inq_dim(int ncid, int dimid, StringBuilder name, out IntPtr length);
        [DllImport(lib)] public static extern int nc_inq_dimid(int ncid, string name, out int dimid);
        [DllImport(lib)] public static extern int nc_def_dim(int ncid, string name, IntPtr length, out int dimid);
        [DllImport(lib)] public static extern int nc_inq_var(int ncid, int varid, StringBuilder name, out NcType xtype, out int ndims, int[] dimids, out int natts);
        [DllImport(lib)] public static extern int nc_def_var(int ncid, string name, NcType xtype, int ndims, int[] dimids, out int varid);

        [DllImport(lib)] public static extern int nc_inq_attname(int ncid, int varid, int attnum, StringBuilder name);
        [DllImport(lib)] public static extern int nc_inq_att(int ncid, int varid, string name, out NcType xtype, out IntPtr length);
        [DllImport(lib)] public static extern int nc_get_att_text(int ncid, int varid, string name, byte[] value);
        [DllImport(lib)] public static extern int nc_get_att_double(int ncid, int varid, string name, double[] value);
        [DllImport(lib)] public static extern int nc_put_att_text(int ncid, int varid, string name, IntPtr length, byte[] value);
        [DllImport(lib)] public static extern int nc_put_att_double(int ncid, int varid, string name, NcType xtype, IntPtr length, double[] value);

        [DllImport(lib)] public static extern int nc_get_vara_int(int ncid, int varid, IntPtr[] start, IntPtr[] count, int[] data);
        [DllImport(lib)] public static extern int nc_get_vara_float(int ncid, int varid, IntPtr[] start, IntPtr[] count, float[] data);
        [DllImport(lib)] public static extern int nc_get_vara_double(int ncid, int varid, IntPtr[] start, IntPtr[] count, double[] data);
        [DllImport(lib)] public static extern int nc_put_vara_int(int ncid, int varid, IntPtr[] start, IntPtr[] count, int[] data);
        [DllImport(lib)] public static extern int nc_put_vara_float(int ncid, int varid, IntPtr[] start, IntPtr[] count, float[] data);
        [DllImport(lib)] public static extern int nc_put_vara_double(int ncid, int varid, IntPtr[] start, IntPtr[] count, double[] data);
    }
}
