using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Nc = NetCDFInterop.NetCDF;
using NcType = NetCDFInterop.NcType;

namespace NetCDF
{
    /// <summary>
    /// Reads the header and the variables of an open netCDF file into the structs below, and
    /// writes them into a new file, through the NetCDFInterop layer. Each method returns the
    /// netCDF status, 0 on success.
    /// </summary>
    public static class NetCDF
    {
        public struct NcHeader
        {
            public int nbAttribs, nbDims, nbVars;
            public NcAttribute[] Attribs;
            public NcDimension[] Dims;
            public NcVariable[] Vars;
        }

        /// <summary>
        /// Value holds a text attribute's characters, or a numeric attribute's values separated by
        /// spaces in the current culture's format. ncType is the type it is written back with.
        /// </summary>
        public struct NcAttribute
        {
            public string name, Value;
            public NcType ncType;
        }

        public struct NcDimension
        {
            public string name;
            public int Value;
        }

        public struct NcVariable
        {
            public string name;
            public NcType ncType, ncPackedDataType;
            public int nbDims, nbAttribs;
            public string[] dimNames;
            public NcAttribute[] Attribs;
            public bool packedData;
            public double scale_factor, add_offset;
        }

        /// <summary>Integer types are read into dInt, float into dSingle and double into dDouble.</summary>
        public struct NcData
        {
            public int[] dInt;
            public float[] dSingle;
            public double[] dDouble;
        }

        public static int readHeader(string file, int ncid, ref NcHeader header)
        {
            int status = Nc.nc_inq(ncid, out header.nbDims, out header.nbVars, out header.nbAttribs, out int unlimdimid);
            if (status != 0) return status;
            header.Attribs = readAttributes(ncid, Nc.NC_GLOBAL, header.nbAttribs);

            NcDimension[] dims = new NcDimension[header.nbDims];
            for (int i = 0; i < dims.Length; i++)
            {
                StringBuilder name = new StringBuilder(Nc.NC_MAX_NAME + 1);
                Nc.nc_inq_dim(ncid, i, name, out IntPtr length);
                dims[i].name = name.ToString();
                dims[i].Value = (int)length;
            }
            header.Dims = dims;

            header.Vars = new NcVariable[header.nbVars];
            for (int i = 0; i < header.nbVars; i++)
            {
                StringBuilder name = new StringBuilder(Nc.NC_MAX_NAME + 1);
                int[] dimids = new int[1024]; // NC_MAX_VAR_DIMS
                Nc.nc_inq_var(ncid, i, name, out header.Vars[i].ncType, out header.Vars[i].nbDims, dimids, out header.Vars[i].nbAttribs);
                header.Vars[i].name = name.ToString();
                header.Vars[i].dimNames = dimids.Take(header.Vars[i].nbDims).Select(id => dims[id].name).ToArray();
                header.Vars[i].Attribs = readAttributes(ncid, i, header.Vars[i].nbAttribs);
            }
            return 0;
        }

        public static int readVariable(string file, int ncid, int varid, ref NcHeader header, ref NcData data)
        {
            NcDimension[] dims = header.Dims;
            IntPtr[] count = header.Vars[varid].dimNames.Select(n => (IntPtr)dims.First(d => d.name == n).Value).ToArray();
            return readSlice(ncid, varid, header.Vars[varid].ncType, new IntPtr[count.Length], count, ref data);
        }

        public static int readVariableSubSample(string file, int ncid, int varid, ref NcHeader header, ref NcData data, ref int[] start, ref int[] count)
        {
            return readSlice(ncid, varid, header.Vars[varid].ncType, start.Select(s => (IntPtr)s).ToArray(), count.Select(c => (IntPtr)c).ToArray(), ref data);
        }

        /// <summary>varid -1 (NC_GLOBAL) writes a global attribute.</summary>
        public static int writeAttribute(string file, int ncid, int varid, ref NcAttribute attribute)
        {
            if (attribute.ncType == NcType.NC_CHAR)
            {
                byte[] text = Encoding.UTF8.GetBytes(attribute.Value ?? "");
                return Nc.nc_put_att_text(ncid, varid, attribute.name, (IntPtr)text.Length, text);
            }
            double[] values = (attribute.Value ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(v => double.Parse(v, CultureInfo.CurrentCulture)).ToArray();
            return Nc.nc_put_att_double(ncid, varid, attribute.name, attribute.ncType, (IntPtr)values.Length, values);
        }

        public static int defineDimension(string file, int ncid, ref NcDimension dimension)
        {
            return Nc.nc_def_dim(ncid, dimension.name, (IntPtr)dimension.Value, out int dimid);
        }

        /// <summary>
        /// Defines the variable on its dimensions, which must be defined already, with its
        /// attributes, and writes its data. The file may be in define mode (as nc_create leaves it)
        /// or in data mode (as the previous call leaves it).
        /// </summary>
        public static int writeVariable(string file, int ncid, ref NcVariable variable, ref NcData data)
        {
            Nc.nc_redef(ncid);
            int[] dimids = new int[variable.nbDims];
            IntPtr[] count = new IntPtr[variable.nbDims];
            for (int i = 0; i < variable.nbDims; i++)
            {
                int dimStatus = Nc.nc_inq_dimid(ncid, variable.dimNames[i], out dimids[i]);
                if (dimStatus != 0) return dimStatus;
                Nc.nc_inq_dim(ncid, dimids[i], null, out count[i]);
            }
            int status = Nc.nc_def_var(ncid, variable.name, variable.ncType, variable.nbDims, dimids, out int varid);
            for (int i = 0; status == 0 && i < variable.nbAttribs; i++)
            {
                status = writeAttribute(file, ncid, varid, ref variable.Attribs[i]);
            }
            if (status == 0) status = Nc.nc_enddef(ncid);
            if (status != 0) return status;

            Array values = variable.ncType == NcType.NC_FLOAT ? data.dSingle : variable.ncType == NcType.NC_DOUBLE ? (Array)data.dDouble : data.dInt;
            // The first dimension takes as many entries as the data hold, up to its length; an
            // unlimited dimension that is still empty takes them all.
            long rest = count.Skip(1).Aggregate(1L, (n, c) => n * (long)c);
            if (count.Length > 0 && rest > 0)
            {
                long entries = (values?.Length ?? 0) / rest;
                count[0] = (IntPtr)((long)count[0] == 0 ? entries : Math.Min(entries, (long)count[0]));
            }
            IntPtr[] start = new IntPtr[count.Length];
            switch (variable.ncType)
            {
                case NcType.NC_FLOAT:
                    return Nc.nc_put_vara_float(ncid, varid, start, count, data.dSingle);
                case NcType.NC_DOUBLE:
                    return Nc.nc_put_vara_double(ncid, varid, start, count, data.dDouble);
                default:
                    return Nc.nc_put_vara_int(ncid, varid, start, count, data.dInt);
            }
        }

        private static NcAttribute[] readAttributes(int ncid, int varid, int nbAttribs)
        {
            NcAttribute[] attributes = new NcAttribute[nbAttribs];
            for (int i = 0; i < nbAttribs; i++)
            {
                StringBuilder name = new StringBuilder(Nc.NC_MAX_NAME + 1);
                Nc.nc_inq_attname(ncid, varid, i, name);
                attributes[i].name = name.ToString();
                Nc.nc_inq_att(ncid, varid, attributes[i].name, out attributes[i].ncType, out IntPtr length);
                if (attributes[i].ncType == NcType.NC_CHAR)
                {
                    byte[] text = new byte[(int)length];
                    Nc.nc_get_att_text(ncid, varid, attributes[i].name, text);
                    attributes[i].Value = Encoding.UTF8.GetString(text);
                }
                else
                {
                    double[] values = new double[(int)length];
                    Nc.nc_get_att_double(ncid, varid, attributes[i].name, values);
                    attributes[i].Value = string.Join(" ", values.Select(v => v.ToString("R", CultureInfo.CurrentCulture)));
                }
            }
            return attributes;
        }

        /// <summary>
        /// Reads the slice into dInt, dSingle or dDouble by the variable's type. Text and the
        /// types of netCDF-4 alone are left unread.
        /// </summary>
        private static int readSlice(int ncid, int varid, NcType type, IntPtr[] start, IntPtr[] count, ref NcData data)
        {
            int size = count.Aggregate(1, (n, c) => n * (int)c);
            switch (type)
            {
                case NcType.NC_BYTE:
                case NcType.NC_SHORT:
                case NcType.NC_INT:
                    data.dInt = new int[size];
                    return Nc.nc_get_vara_int(ncid, varid, start, count, data.dInt);
                case NcType.NC_FLOAT:
                    data.dSingle = new float[size];
                    return Nc.nc_get_vara_float(ncid, varid, start, count, data.dSingle);
                case NcType.NC_DOUBLE:
                    data.dDouble = new double[size];
                    return Nc.nc_get_vara_double(ncid, varid, start, count, data.dDouble);
                default:
                    return 0;
            }
        }
    }
}
