/*
 * Filters mass spectra stored in netCDF files by Kendrick mass. For each listed file, btnRun_Click
 * first copies the mode, tolerance, threshold and the scale factors of the checked molecular type
 * into fields, then awaits ProcessMainFloat on a pool thread, one file at a time. The processing
 * method merges the scans of every numbered data segment into flat arrays and hands them to
 * KendrickMassProcess. That method keeps or drops each peak by whether its mass ratio falls in a
 * tolerance band around any factor. The survivors are written to a new netCDF file, split into
 * segments by a point limit, while progress flows through a Progress<int> into ShowProgress and
 * Cancel sets the shared CancellationTokenSource that the worker polls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Diagnostics;
using static System.Math;


namespace KDF_LM
{
    public partial class frmKDF_LM : Form
    {
        private double[] arydbMassDefect = new double[3];
        /// <summary>
        /// Scale factors of the checked molecular type. btnRun_Click resizes it to one, two, three
        /// or nine entries before its file loop, and the same array is passed to every file of that
        /// run. Each entry opens its own tolerance band in KendrickMassProcess.
        /// </summary>
        private double[] arydblKDScale = new double[3];
        /// <summary>
        /// Timed per file: btnRun_Click resets and restarts it before each file, and ShowProgress
        /// reads it at every report, so the time shown begins again at 00:00 for each file of a
        /// list.
        /// </summary>
        private Stopwatch sw = new Stopwatch();
        /// <summary>
        /// Isotope masses in unified atomic mass units; 12C is exactly 12 because the unit is
        /// defined from it.
        /// </summary>
        private const double mass1H = 1.00782503207;
        private const double mass2H = 2.0141017778;
        private const double mass12C = 12.0;
        private const double mass13C = 13.0033548378;
        private const double mass14N = 14.0030740048;
        private const double mass15N = 15.0001088982;
        private const double mass16O = 15.99491461956;
        private const double mass17O = 16.9991317;
        private const double mass18O = 17.999161;
        private const double mass19F = 18.99840322;
        private const double mass23Na = 22.9897692809;
        private const double mass28Si = 27.9769265325;
        private const double mass29Si = 28.9764947;
        private const double mass30Si = 29.97377017;
        private const double mass31P = 30.97376163;
        private const double mass32S = 31.972071;
        private const double mass33S = 32.97145876;
        private const double mass34S = 33.9678669;
        private const double mass36S = 35.96708076;
        private const double mass35Cl = 34.96885268;
        private const double mass37Cl = 36.96590259;
        private const double mass39K = 38.96370668;
        private const double mass41K = 40.96182576;
        private const double mass55Mn = 54.9380451;
        private const double mass54Fe = 53.9396105;
        private const double mass56Fe = 55.9349375;
        private const double mass57Fe = 56.935394;
        private const double mass58Fe = 57.9332756;
        private const double mass63Cu = 62.9295975;
        private const double mass65Cu = 64.9277895;
        private const double mass64Zn = 63.9291422;
        private const double mass66Zn = 65.9260334;
        private const double mass67Zn = 66.9271273;
        private const double mass68Zn = 67.9248442;
        private const double mass70Zn = 69.9253193;
        private const double mass75As = 74.9215965;
        private const double mass79Br = 78.9183371;
        private const double mass81Br = 80.9162906;
        private const double mass107Ag = 106.905097;
        private const double mass109Ag = 108.904752;
        private const double mass127I = 126.904473;
        private const double mass196Hg = 195.965833;
        private const double mass198Hg = 197.966769;
        private const double mass199Hg = 198.9682799;
        private const double mass200Hg = 199.968326;
        private const double mass201Hg = 200.9703023;
        private const double mass202Hg = 201.970643;
        private const double mass204Hg = 203.9734939;
        private const double mass204Pb = 203.9730436;
        private const double mass206Pb = 205.9744653;
        private const double mass207Pb = 206.9758969;
        private const double mass208Pb = 207.9766521;

        /// <summary>
        /// Mode flags set in btnRun_Click from the Mode radio buttons. The buttons share a group,
        /// so one flag is true at a time. KendrickMassProcess reads them for every scan on the
        /// worker thread, and a peak reaches the output either through the mode's test or through
        /// the threshold.
        /// </summary>
        private bool bolExtractMode = false;
        private bool bolEraseMode = false;
        private bool bolFindMode = false;
        /// <summary>
        /// When true, peaks whose intensity is strictly above intThreshold are kept in every mode.
        /// btnRun_Click clears it at the start of each run, so an unchecked box never inherits a
        /// previous run's threshold.
        /// </summary>
        private bool bolThreshold = false;
        private int intThreshold;
        /// <summary>
        /// Tolerance in percent of the factor, not a fraction: 0.03 gives a half-width of factor ×
        /// 0.0003. Set in btnRun_Click from the combo box text.
        /// </summary>
        private double dblTolerance;
        private bool bolReadingData = false;
        private bool bolWritingData = false;
        private bool bolRatioCheck = false;

        //Netcdf
        public struct VariablIndex
        {
            /// <summary>
            /// variable_type is the variable name with a trailing _number removed, and data_segment
            /// is that number, or 0 when the name has none. variable_id is the variable's position
            /// in the header, which is also its index into var_r and nc_data_r.
            /// </summary>
            public string variable_name, variable_type;
            public int variable_id, data_segment;
        }

        // Molecular type:
        private double MD_CH2 = 0.015650064140000808;
        private double MD_CH = 0.007825032070000404;
        private double MD_CF2 = -0.0031935599999997066;
        private double MD_CF = -0.0015967799999998533;
        /// <summary>
        /// Chlorine, bromine and silicon types have one value per isotope combination, and the
        /// radio handlers show them on separate label lines. The mass defects are displayed, while
        /// the filtering uses the KD_ factors.
        /// </summary>
        private double MD_CCl35Cl35 = -0.06229464000000462;
        private double MD_CCl35Cl37 = -0.06524473000000341;
        private double MD_CCl37Cl37 = -0.06819482000000221;
        private double MD_CCl35 = -0.03114732000000231;
        private double MD_CCl37 = -0.034097410000001105;
        private double MD_CBr79Br79 = -0.16332579999999552;
        private double MD_CBr79Br81 = -0.16537230000000136;
        private double MD_CBr81Br81 = -0.1674188000000072;
        private double MD_CBr79 = -0.08166289999999776;
        private double MD_CBr81 = -0.0837094000000036;
        private double MD_Si28Me2 = 0.023876724920000925;
        private double MD_Si29Me2 = 0.02344489242000236;
        private double MD_Si30Me2 = 0.020720362420000527;
        private double MD_Si28OMe2 = 0.0187913444799932;
        private double MD_Si29OMe2 = 0.018359511979994636;
        private double MD_Si30OMe2 = 0.015634981979999907;
        private double MD_Si28O2Me2 = 0.013705964039999685;
        private double MD_Si29O2Me2 = 0.013274131540001122;
        private double MD_Si30O2Me2 = 0.010549601540006392;
        private double MD_Si28Ph2 = 0.055176853199981224;
        private double MD_Si29Ph2 = 0.05474502069998266;
        private double MD_Si30Ph2 = 0.05202049069998793;
        private double MD_Si28OPh2 = 0.05009147275998771;
        private double MD_Si29OPh2 = 0.049659640259989146;
        private double MD_Si30OPh2 = 0.04693511025999442;
        private double MD_Si28O2Ph2 = 0.045006092319994195;
        private double MD_Si29O2Ph2 = 0.04457425981999563;
        private double MD_Si30O2Ph2 = 0.0418497298200009;
        private double MD_Si28MePh = 0.039526789060005285;
        private double MD_Si29MePh = 0.03909495656000672;
        private double MD_Si30MePh = 0.03637042655999778;
        private double MD_Si28OMePh = 0.03444140861998335;
        private double MD_Si29OMePh = 0.034009576119984786;
        private double MD_Si30OMePh = 0.031285046119990056;
        private double MD_Si28O2MePh = 0.029356028179989835;
        private double MD_Si29O2MePh = 0.02892419567999127;
        private double MD_Si30O2MePh = 0.026199665679996542;

        // Kendrick mass scale:
        private double KD_CH2 = 0.998883386495212;
        private double KD_CH = 0.9993984365525591;
        private double KD_CF2 = 1.0000638752797908;
        private double KD_CF = 1.000051511685575;
        /// <summary>
        /// btnRun_Click copies every combination of the checked type into arydblKDScale, so a peak
        /// that falls in the band of any one of them counts as matched. Each factor lies near 1,
        /// which keeps the bands narrow: at 0.03 % the half-width is about 0.0003.
        /// </summary>
        private double KD_CCl35Cl35 = 1.0007602683004888;
        private double KD_CCl35Cl37 = 1.0007773267437323;
        private double KD_CCl37Cl37 = 1.0007935923126152;
        private double KD_CCl35 = 1.000663148410548;
        private double KD_CCl37 = 1.0006963500762052;
        private double KD_CBr79Br79 = 1.000961663908984;
        private double KD_CBr79Br81 = 1.0009623921686421;
        private double KD_CBr81Br81 = 1.0009631036877222;
        private double KD_CBr79 = 1.000898200545729;
        private double KD_CBr81 = 1.0009009119871173;
        private double KD_Si28Me2 = 0.9995885017295002;
        private double KD_Si29Me2 = 0.9996027867830701;
        private double KD_Si30Me2 = 0.9996547798444456;
        private double KD_Si28OMe2 = 0.9997461273801063;
        private double KD_Si29OMe2 = 0.9997552664161222;
        private double KD_Si30OMe2 = 0.9997943188663265;
        private double KD_Si28O2Me2 = 0.9998477346989193;
        private double KD_Si29O2Me2 = 0.9998541516974676;
        private double KD_Si30O2Me2 = 0.9998853435656488;
        private double KD_Si28Ph2 = 0.9996969223608265;
        private double KD_Si29Ph2 = 0.9997009363472452;
        private double KD_Si30Ph2 = 0.9997173598498875;
        private double KD_Si28OPh2 = 0.9997470767501924;
        private double KD_Si29OPh2 = 0.9997505163266808;
        private double KD_Si30OPh2 = 0.9997653795083933;
        private double KD_Si28O2Ph2 = 0.9997897353778925;
        private double KD_Si29O2Ph2 = 0.9997927208348621;
        private double KD_Si30O2Ph2 = 0.9998062887821395;
        private double KD_Si28MePh = 0.9996707185531524;
        private double KD_Si29MePh = 0.9996770055445802;
        private double KD_Si30MePh = 0.9997019705975123;
        private double KD_Si28OMePh = 0.9997468184655052;
        private double KD_Si29OMePh = 0.9997518165291581;
        private double KD_Si30OMePh = 0.9997733481499536;
        private double KD_Si28O2MePh = 0.999806905528334;
        private double KD_Si29O2MePh = 0.9998109887014366;
        private double KD_Si30O2MePh = 0.99982990123929;

        /// <summary>
        /// Set in btnRun_Click from the checked molecular type and placed in each output file name.
        /// </summary>
        private string strMolecularType;

        private TimeSpan ts;

        public static bool bolProcessing = false;
        /// <summary>
        /// Replaced with a new source for each file in btnRun_Click and cancelled by
        /// btnCancel_Click. Both KendrickMassProcess overloads read this field directly, so it has
        /// to be set before either runs. btnRun_Click also reads it after its loop to tell a cancel
        /// from an error.
        /// </summary>
        private CancellationTokenSource _cts;

        public frmKDF_LM()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This is the progress callback. The percent must be between 0 and 100 for the progress
        /// bar. Elapsed time is shown as minutes and seconds only, so runs of an hour or more wrap
        /// around. A report that arrives once Run is enabled again is dropped: a file processed
        /// before btnRun_Click reaches its await finishes first, and would be shown as Processing.
        /// </summary>
        private void ShowProgress(int percent)
        {
            if (btnRun.Enabled) return;
            // The percent values come from the worker's reports, 10 to 100, which lie within the
            // bar's default 0 to 100 range.
            progressBar1.Value = percent;
            lblStatus.ForeColor = System.Drawing.Color.Black;
            lblStatus.Text = "Processing";
            ts = sw.Elapsed;
            lblTime.Text = String.Format("{0:00}:{1:00}", ts.Minutes, ts.Seconds);
        }

        /// <summary>
        /// Reads fileR, filters its peaks with KendrickMassProcess against arydblTGTKDScale and
        /// writes fileW, storing times, intensities and peak values as float. It reads the peaks of
        /// every scan with readVariableSubSample, without the start-offset test the other two
        /// variants make, and reports no progress. It copies all global attributes unchanged and
        /// splits the output with a 2^30 point limit, under which a segment keeps the scan that
        /// crosses the limit. It returns 0 on success and throws when opening, creating or writing
        /// fails.
        /// </summary>
        private int ProcessMain(string fileR, string fileW, double[] arydblTGTKDScale, CancellationToken token)
        {
            int ncid_r = 0;
            NetCDF.NetCDF.NcHeader nc_header_r = new NetCDF.NetCDF.NcHeader();
            NetCDF.NetCDF.NcData[] nc_data_r = new NetCDF.NetCDF.NcData[0];
            NetCDF.NetCDF.NcAttribute[] att_r = new NetCDF.NetCDF.NcAttribute[0];
            NetCDF.NetCDF.NcVariable[] var_r = new NetCDF.NetCDF.NcVariable[0];
            NetCDF.NetCDF.NcDimension[] dim_r = new NetCDF.NetCDF.NcDimension[0];

            // These grow by appending each input segment's values in segment order. Position k
            // over the whole run is therefore the k-th scan counted through segments 0, 1, 2 and
            // on, and the writer later cuts them up again by its own limit.
            int[] actual_scan_number = { };
            float[] scan_acquisition_time = { };
            float[] total_intensity = { };
            int[] scan_index = { };
            int[] point_count = { };
            // One-element start and count arrays passed by ref to readVariableSubSample; each scan
            // overwrites slot 0 before both of its reads.
            int[] subcount = { 0 };
            int[] uncount = { 0 };
            float[][] mass_values = null;
            float[][] intensity_values = null;

            int numDataSeg = 0;

            VariablIndex[] varIndex;


            //Open the netCDF file
            if (NetCDFInterop.NetCDF.nc_open(fileR, NetCDFInterop.CreateMode.NC_64BIT_OFFSET, out ncid_r) != 0)
            {
                // nc_open returns 0 on success; any other code stops this file before anything is
                // read or written.
                throw new Exception("Error while opening Netcdf file for data input " + fileR);
            }
            // Read the header of the netcdf file.
            NetCDF.NetCDF.readHeader(fileR, ncid_r, ref nc_header_r);
            // The header counts size the working arrays. nc_data_r gets one slot per variable, so
            // a variable's header position indexes its data directly.
            Array.Resize<NetCDF.NetCDF.NcAttribute>(ref att_r, nc_header_r.nbAttribs);
            Array.Resize<NetCDF.NetCDF.NcDimension>(ref dim_r, nc_header_r.nbDims);
            Array.Resize<NetCDF.NetCDF.NcVariable>(ref var_r, nc_header_r.nbVars);
            Array.Resize<NetCDF.NetCDF.NcData>(ref nc_data_r, nc_header_r.nbVars);

            for (int i = 0; i < nc_header_r.nbAttribs; i++)
            {
                att_r[i] = nc_header_r.Attribs[i];
            }

            // Highest segment number found in any variable name. The read loop runs segments 0
            // through maxds, so a file without numbered names has only segment 0.
            int maxds = 0;
            varIndex = new VariablIndex[nc_header_r.nbVars];
            for (int i = 0; i < nc_header_r.nbVars; i++)
            {
                var_r[i] = nc_header_r.Vars[i];

                varIndex[i].variable_name = var_r[i].name;
                varIndex[i].variable_id = i;
                // Splits the name on underscores so that a trailing number can be taken as the
                // segment. For example, mass_values_2 gives mass, values and 2, hence type
                // mass_values and segment 2.
                string[] aryVarName = var_r[i].name.Split('_');
                int vname = 0;
                // A last part that is not a whole number, as in mass_values, means segment 0 and
                // the whole name as type. TryParse also sets vname to 0 here, so maxds is not
                // raised.
                if (!int.TryParse(aryVarName.Last(), out vname))
                {
                    varIndex[i].data_segment = 0;
                    varIndex[i].variable_type = var_r[i].name;
                }
                else
                {
                    varIndex[i].data_segment = vname;
                    // Rejoins every part except the number with underscores. variable_type starts
                    // out null in the new array, which marks the first part.
                    for (int j = 0; j < aryVarName.Length - 1; j++)
                    {
                        if (null == varIndex[i].variable_type)
                        {
                            varIndex[i].variable_type = aryVarName[j];
                        }
                        else
                        {
                            varIndex[i].variable_type = varIndex[i].variable_type + "_" + aryVarName[j];
                        }
                    }
                }
                if (maxds < vname)
                {
                    maxds = vname;
                }

                // Peak arrays are not read whole here; they are read one scan at a time below.
                // Every other variable is read fully into nc_data_r at its own index.
                if (varIndex[i].variable_type == "mass_values" || varIndex[i].variable_type == "intensity_values")
                { }
                else
                {
                    NetCDF.NetCDF.readVariable(fileR, ncid_r, i, ref nc_header_r, ref nc_data_r[i]);
                }

            }

            for (int i = 0; i < nc_header_r.nbDims; i++)
            {
                dim_r[i] = nc_header_r.Dims[i];
            }

            // Finds the scan-number variable by type. If several match, the last one wins; if none
            // does, index stays 0 and variable 0 is used.
            int index = 0;
            for (int i = 0; i < varIndex.Length; i++)
            {
                if (varIndex[i].variable_type == "actual_scan_number") index = varIndex[i].variable_id;
            }
            // Scan numbers are copied once, from the single matching variable, not once per
            // segment.
            Array.Resize<int>(ref actual_scan_number, nc_data_r[index].dInt.Length);
            nc_data_r[index].dInt.CopyTo(actual_scan_number, 0);

            List<float[]> mass_values_tmp = new List<float[]>();
            List<float[]> intensity_values_tmp = new List<float[]>();

            // Each pass collects one input segment: it finds that segment's variable IDs, appends
            // its per-scan arrays to the flat ones, then reads its peaks scan by scan.
            for (int nds = 0; nds <= maxds; nds++)
            {
                // IDs for this segment. An ID that matches no variable stays 0 and then points at
                // variable 0.
                int ivscan = 0, iti = 0, iscin = 0, ipoc = 0, imv = 0, iiv = 0;
                for (int j = 0; j < varIndex.Length; j++)
                {
                    if (varIndex[j].variable_type == "scan_acquisition_time" && varIndex[j].data_segment == nds) { ivscan = varIndex[j].variable_id; }
                    if (varIndex[j].variable_type == "total_intensity" && varIndex[j].data_segment == nds) { iti = varIndex[j].variable_id; }
                    if (varIndex[j].variable_type == "scan_index" && varIndex[j].data_segment == nds) { iscin = varIndex[j].variable_id; }
                    if (varIndex[j].variable_type == "point_count" && varIndex[j].data_segment == nds) { ipoc = varIndex[j].variable_id; }
                    if (varIndex[j].variable_type == "mass_values" && varIndex[j].data_segment == nds) { imv = varIndex[j].variable_id; }
                    if (varIndex[j].variable_type == "intensity_values" && varIndex[j].data_segment == nds) { iiv = varIndex[j].variable_id; }

                }


                float[] scan_acquisition_time_tmp = { };
                // Times are kept as float: double input is narrowed by a cast, and a type other
                // than float or double adds nothing for this segment.
                NetCDFInterop.NcType datatype = var_r[ivscan].ncType;
                switch (datatype)
                {
                    case NetCDFInterop.NcType.NC_FLOAT:
                        if (nc_data_r[ivscan].dSingle != null)
                        {
                            scan_acquisition_time = scan_acquisition_time.Concat(nc_data_r[ivscan].dSingle).ToArray();
                        }
                        break;
                    case NetCDFInterop.NcType.NC_DOUBLE:
                        if (nc_data_r[ivscan].dDouble != null)
                        {
                            Array.Resize<float>(ref scan_acquisition_time_tmp, nc_data_r[ivscan].dDouble.Length);
                            for (int j = 0; j < nc_data_r[ivscan].dDouble.Length; j++)
                            {
                                scan_acquisition_time_tmp[j] = (float)nc_data_r[ivscan].dDouble[j];
                            }
                            scan_acquisition_time = scan_acquisition_time.Concat(scan_acquisition_time_tmp).ToArray();
                        }
                        break;
                    default:
                        break;
                }

                float[] total_intensity_tmp = { };
                // Total intensities follow the same rules as the times above: float is kept,
                // double is narrowed, and other types are skipped.
                datatype = var_r[iti].ncType;
                switch (datatype)
                {
                    case NetCDFInterop.NcType.NC_FLOAT:
                        if (nc_data_r[iti].dSingle != null)
                        {
                            total_intensity = total_intensity.Concat(nc_data_r[iti].dSingle).ToArray();
                        }
                        break;
                    case NetCDFInterop.NcType.NC_DOUBLE:
                        if (nc_data_r[iti].dDouble != null)
                        {
                            Array.Resize<float>(ref total_intensity_tmp, nc_data_r[iti].dDouble.Length);
                            for (int j = 0; j < nc_data_r[iti].dDouble.Length; j++)
                            {
                                total_intensity_tmp[j] = (float)nc_data_r[iti].dDouble[j];
                            }
                            total_intensity = total_intensity.Concat(total_intensity_tmp).ToArray();
                        }
                        break;
                    default:
                        break;
                }

                // Start offsets and lengths are appended as stored, each relative to its own
                // segment's peak arrays. KendrickMassProcess later replaces both with values for
                // the filtered output.
                scan_index = scan_index.Concat(nc_data_r[iscin].dInt).ToArray();
                point_count = point_count.Concat(nc_data_r[ipoc].dInt).ToArray();

                // read data segment
                for (int j = 0; j < nc_data_r[iscin].dInt.Length; j++)
                {
                    // Scan j's start and length are taken from this segment's own index and count
                    // arrays, at the same position.
                    subcount[0] = nc_data_r[iscin].dInt[j];
                    uncount[0] = nc_data_r[ipoc].dInt[j];

                    // Both reads use the same start and count, so a scan's mass and intensity
                    // arrays have the same length and line up peak for peak.
                    NetCDF.NetCDF.readVariableSubSample(fileR, ncid_r, imv, ref nc_header_r, ref nc_data_r[imv], ref subcount, ref uncount);
                    NetCDF.NetCDF.readVariableSubSample(fileR, ncid_r, iiv, ref nc_header_r, ref nc_data_r[iiv], ref subcount, ref uncount);

                    // Mass values
                    float[] mzs_tmp = null;
                    // The scan's masses are copied into a fresh array before the next call reads
                    // into the same nc_data_r slot, so each list entry keeps its own scan.
                    datatype = var_r[imv].ncType;
                    switch (datatype)
                    {
                        case NetCDFInterop.NcType.NC_FLOAT:
                            if (nc_data_r[imv].dSingle != null)
                            {
                                Array.Resize<float>(ref mzs_tmp, nc_data_r[imv].dSingle.Length);
                                for (int k = 0; k < nc_data_r[imv].dSingle.Length; k++)
                                {
                                    mzs_tmp[k] = nc_data_r[imv].dSingle[k];
                                }
                            }
                            break;
                        case NetCDFInterop.NcType.NC_DOUBLE:
                            if (nc_data_r[imv].dDouble != null)
                            {
                                Array.Resize<float>(ref mzs_tmp, nc_data_r[imv].dDouble.Length);
                                for (int k = 0; k < nc_data_r[imv].dDouble.Length; k++)
                                {
                                    mzs_tmp[k] = (float)nc_data_r[imv].dDouble[k];
                                }
                            }
                            break;
                        default:
                            break;
                    }
                    mass_values_tmp.Add(mzs_tmp);


                    float[] ints_tmp = null;
                    datatype = var_r[iiv].ncType;
                    switch (datatype)
                    {
                        case NetCDFInterop.NcType.NC_FLOAT:
                            if (nc_data_r[iiv].dSingle != null)
                            {
                                Array.Resize<float>(ref ints_tmp, nc_data_r[iiv].dSingle.Length);
                                for (int k = 0; k < nc_data_r[iiv].dSingle.Length; k++)
                                {
                                    ints_tmp[k] = nc_data_r[iiv].dSingle[k];
                                }
                            }
                            break;
                        case NetCDFInterop.NcType.NC_DOUBLE:
                            if (nc_data_r[iiv].dDouble != null)
                            {
                                Array.Resize<float>(ref ints_tmp, nc_data_r[iiv].dDouble.Length);
                                for (int k = 0; k < nc_data_r[iiv].dDouble.Length; k++)
                                {
                                    ints_tmp[k] = (float)nc_data_r[iiv].dDouble[k];
                                }
                            }
                            break;
                        default:
                            break;
                    }

                    intensity_values_tmp.Add(ints_tmp);
                }
            }


            // ToArray replaces the resized array, so the result has one entry per scan over all
            // segments, in the order the scans were read.
            Array.Resize<float[]>(ref mass_values, mass_values_tmp.Count);
            mass_values = mass_values_tmp.ToArray();
            mass_values_tmp.Clear();

            Array.Resize<float[]>(ref intensity_values, intensity_values_tmp.Count);
            intensity_values = intensity_values_tmp.ToArray();
            intensity_values_tmp.Clear();

            // The read-side arrays are dropped and the input is closed before filtering, so the
            // flat arrays carry everything from here on.
            var_r = null;
            dim_r = null;
            nc_data_r = null;

            NetCDFInterop.NetCDF.nc_close(ncid_r);

            // Filtering replaces scan_index, point_count, total_intensity and both peak arrays
            // with the kept values; scan numbers and times are left as read.
            KendrickMassProcess(ref actual_scan_number, ref scan_acquisition_time, ref total_intensity, ref scan_index, ref point_count, ref mass_values, ref intensity_values, arydblTGTKDScale);

            // 2^30
            int sizeMax = (int)Truncate(Math.Pow(2, 30));
            // Packs scans into output segments by point total. The check runs before a scan is
            // added, so a segment can pass 2^30 by the last scan it took. With 600,000,000 points
            // per scan, scans 0 and 1 give 1,200,000,000; at scan 2 the total is over the limit,
            // so the segment closes with 2 scans and scan 2 starts the next one.
            int maxScanSize = 0, curScanSize = 0, calSeg = 0;
            List<int> uniscan = new List<int>();
            List<int> unipoint = new List<int>();

            for (int i = 0; i < point_count.Length; i++)
            {
                if (curScanSize < sizeMax)
                {
                    curScanSize = curScanSize + point_count[i];
                    maxScanSize += 1;
                }
                else
                {
                    calSeg = calSeg + 1;
                    uniscan.Add(maxScanSize);
                    unipoint.Add(curScanSize);

                    maxScanSize = 0;
                    curScanSize = 0;
                    // Stepping back one makes the loop take the same scan again, now as the first
                    // scan of the new segment.
                    i--;
                }
            }

            // The segment still open is closed after the loop, so numDataSeg is at least 1; an
            // empty point_count gives one segment with 0 scans and 0 points.
            uniscan.Add(maxScanSize);
            unipoint.Add(curScanSize);
            numDataSeg = uniscan.Count;


            int ncid = 0;
            NetCDF.NetCDF.NcHeader nc_header_w = new NetCDF.NetCDF.NcHeader();
            NetCDF.NetCDF.NcData[] nc_data_w = new NetCDF.NetCDF.NcData[0];
            NetCDF.NetCDF.NcVariable[] var_w = new NetCDF.NetCDF.NcVariable[0];
            NetCDF.NetCDF.NcDimension[] dim_w = new NetCDF.NetCDF.NcDimension[0];

            // An existing output is deleted first so nc_create starts from a new file; a failure
            // to create stops the file with an exception.
            if (System.IO.File.Exists(fileW)) { System.IO.File.Delete(fileW); }
            if (NetCDFInterop.NetCDF.nc_create(fileW, NetCDFInterop.CreateMode.NC_64BIT_OFFSET, out ncid) != 0)
            {
                throw new Exception("Error while creating Netcdf file " + fileW);
            }
            // Global attributes are copied as read and written unchanged in this variant.
            Array.Resize<NetCDF.NetCDF.NcAttribute>(ref nc_header_w.Attribs, att_r.Length);
            for (int k = 0; k < att_r.Length; k++)
            {
                nc_header_w.Attribs[k] = att_r[k];
            }
            nc_header_w.nbAttribs = att_r.Length;
            for (int k = 0; k < nc_header_w.nbAttribs; k++)
            {
                NetCDF.NetCDF.writeAttribute(fileW, ncid, NetCDFInterop.NetCDF.NC_GLOBAL, ref nc_header_w.Attribs[k]);
            }

            // Two dimensions per output segment, scans first and then points. With two segments
            // they are scan_number, point_number, scan_number_1 and point_number_1, sized from
            // uniscan and unipoint.
            Array.Resize<NetCDF.NetCDF.NcDimension>(ref dim_w, 2 * numDataSeg);
            for (int i = 0; i < numDataSeg; i++)
            {
                if (i == 0)
                {
                    dim_w[0].name = "scan_number"; dim_w[0].Value = uniscan[i];
                    dim_w[1].name = "point_number"; dim_w[1].Value = unipoint[i];
                }
                else
                {
                    dim_w[2 * i].name = "scan_number_" + i; dim_w[2 * i].Value = uniscan[i];
                    dim_w[(2 * i) + 1].name = "point_number_" + i; dim_w[(2 * i) + 1].Value = unipoint[i];
                }
            }

            // Kept so the header can be given the same dimension list after the data are filled.
            int nbDims = dim_w.Length;
            for (int i = 0; i < dim_w.Length; i++)
            {
                NetCDF.NetCDF.defineDimension(fileW, ncid, ref dim_w[i]);
            }

            // One shared actual_scan_number plus six variables per segment. With two segments that
            // makes 13 variables, and segment i's set sits at 6i+1 through 6i+6.
            Array.Resize<NetCDF.NetCDF.NcVariable>(ref var_w, 1 + 6 * numDataSeg);

            // Each output variable has a single dimension, so every entry gets a one-slot
            // dimension name array.
            for (int i = 0; i < var_w.Length; i++)
            {
                Array.Resize<string>(ref var_w[i].dimNames, 1);
            }


            // actual_scan_number is defined once, on scan_number, the first segment's scan
            // dimension; every other slot below is laid out per segment.
            var_w[0].Attribs = null;
            var_w[0].add_offset = 0;
            var_w[0].dimNames[0] = "scan_number";
            var_w[0].name = "actual_scan_number";
            var_w[0].nbAttribs = 0;
            var_w[0].nbDims = 1;
            var_w[0].ncPackedDataType = NetCDFInterop.NcType.NC_INT;
            var_w[0].ncType = NetCDFInterop.NcType.NC_INT;
            var_w[0].packedData = false;
            var_w[0].scale_factor = 1;


            // Segment 0 variables use the plain names. Later segments reuse the same layout with a
            // _i suffix on names and dimensions, set up in the loop below.
            var_w[1].Attribs = null;
            var_w[1].add_offset = 0;
            var_w[1].dimNames[0] = "scan_number";
            var_w[1].name = "scan_acquisition_time";
            var_w[1].nbAttribs = 0;
            var_w[1].nbDims = 1;
            var_w[1].ncPackedDataType = NetCDFInterop.NcType.NC_FLOAT;
            var_w[1].ncType = NetCDFInterop.NcType.NC_FLOAT;
            var_w[1].packedData = false;
            var_w[1].scale_factor = 1;


            var_w[2].Attribs = null;
            var_w[2].add_offset = 0;
            var_w[2].dimNames[0] = "scan_number";
            var_w[2].name = "scan_index";
            var_w[2].nbAttribs = 0;
            var_w[2].nbDims = 1;
            var_w[2].ncPackedDataType = NetCDFInterop.NcType.NC_INT;
            var_w[2].ncType = NetCDFInterop.NcType.NC_INT;
            var_w[2].packedData = false;
            var_w[2].scale_factor = 1;

            var_w[3].Attribs = null;
            var_w[3].add_offset = 0;
            var_w[3].dimNames[0] = "scan_number";
            var_w[3].name = "point_count";
            var_w[3].nbAttribs = 0;
            var_w[3].nbDims = 1;
            var_w[3].ncPackedDataType = NetCDFInterop.NcType.NC_INT;
            var_w[3].ncType = NetCDFInterop.NcType.NC_INT;
            var_w[3].packedData = false;
            var_w[3].scale_factor = 1;


            var_w[4].Attribs = null;
            var_w[4].add_offset = 0;
            var_w[4].dimNames[0] = "scan_number";
            var_w[4].name = "total_intensity";
            var_w[4].nbAttribs = 0;
            var_w[4].nbDims = 1;
            var_w[4].ncPackedDataType = NetCDFInterop.NcType.NC_FLOAT;
            var_w[4].ncType = NetCDFInterop.NcType.NC_FLOAT;
            var_w[4].packedData = false;
            var_w[4].scale_factor = 1;


            // Peak arrays run along the point dimension and hold every kept peak of the segment's
            // scans end to end.
            var_w[5].Attribs = null;
            var_w[5].add_offset = 0;
            var_w[5].dimNames[0] = "point_number";
            var_w[5].name = "mass_values";
            var_w[5].nbAttribs = 0;
            var_w[5].nbDims = 1;
            var_w[5].ncPackedDataType = NetCDFInterop.NcType.NC_FLOAT;
            var_w[5].ncType = NetCDFInterop.NcType.NC_FLOAT;
            var_w[5].packedData = false;
            var_w[5].scale_factor = 1;

            var_w[6].Attribs = null;
            var_w[6].add_offset = 0;
            var_w[6].dimNames[0] = "point_number";
            var_w[6].name = "intensity_values";
            var_w[6].nbAttribs = 0;
            var_w[6].nbDims = 1;
            var_w[6].ncPackedDataType = NetCDFInterop.NcType.NC_FLOAT;
            var_w[6].ncType = NetCDFInterop.NcType.NC_FLOAT;
            var_w[6].packedData = false;
            var_w[6].scale_factor = 1;

            // Segments after the first get the same six variables, with the segment number added
            // to both the variable name and its dimension.
            for (int i = 1; i < numDataSeg; i++)
            {
                var_w[6 * i + 1].Attribs = null;
                var_w[6 * i + 1].add_offset = 0;
                var_w[6 * i + 1].dimNames[0] = "scan_number_" + i;
                var_w[6 * i + 1].name = "scan_acquisition_time_" + i;
                var_w[6 * i + 1].nbAttribs = 0;
                var_w[6 * i + 1].nbDims = 1;
                var_w[6 * i + 1].ncPackedDataType = NetCDFInterop.NcType.NC_FLOAT;
                var_w[6 * i + 1].ncType = NetCDFInterop.NcType.NC_FLOAT;
                var_w[6 * i + 1].packedData = false;
                var_w[6 * i + 1].scale_factor = 1;


                var_w[6 * i + 2].Attribs = null;
                var_w[6 * i + 2].add_offset = 0;
                var_w[6 * i + 2].dimNames[0] = "scan_number_" + i;
                var_w[6 * i + 2].name = "scan_index_" + i;
                var_w[6 * i + 2].nbAttribs = 0;
                var_w[6 * i + 2].nbDims = 1;
                var_w[6 * i + 2].ncPackedDataType = NetCDFInterop.NcType.NC_INT;
                var_w[6 * i + 2].ncType = NetCDFInterop.NcType.NC_INT;
                var_w[6 * i + 2].packedData = false;
                var_w[6 * i + 2].scale_factor = 1;

                var_w[6 * i + 3].Attribs = null;
                var_w[6 * i + 3].add_offset = 0;
                var_w[6 * i + 3].dimNames[0] = "scan_number_" + i;
                var_w[6 * i + 3].name = "point_count_" + i;
                var_w[6 * i + 3].nbAttribs = 0;
                var_w[6 * i + 3].nbDims = 1;
                var_w[6 * i + 3].ncPackedDataType = NetCDFInterop.NcType.NC_INT;
                var_w[6 * i + 3].ncType = NetCDFInterop.NcType.NC_INT;
                var_w[6 * i + 3].packedData = false;
                var_w[6 * i + 3].scale_factor = 1;

                var_w[6 * i + 4].Attribs = null;
                var_w[6 * i + 4].add_offset = 0;
                var_w[6 * i + 4].dimNames[0] = "scan_number_" + i;
                var_w[6 * i + 4].name = "total_intensity_" + i;
                var_w[6 * i + 4].nbAttribs = 0;
                var_w[6 * i + 4].nbDims = 1;
                var_w[6 * i + 4].ncPackedDataType = NetCDFInterop.NcType.NC_FLOAT;
                var_w[6 * i + 4].ncType = NetCDFInterop.NcType.NC_FLOAT;
                var_w[6 * i + 4].packedData = false;
                var_w[6 * i + 4].scale_factor = 1;

                var_w[6 * i + 5].Attribs = null;
                var_w[6 * i + 5].add_offset = 0;
                var_w[6 * i + 5].dimNames[0] = "point_number_" + i;
                var_w[6 * i + 5].name = "mass_values_" + i;
                var_w[6 * i + 5].nbAttribs = 0;
                var_w[6 * i + 5].nbDims = 1;
                var_w[6 * i + 5].ncPackedDataType = NetCDFInterop.NcType.NC_FLOAT;
                var_w[6 * i + 5].ncType = NetCDFInterop.NcType.NC_FLOAT;
                var_w[6 * i + 5].packedData = false;
                var_w[6 * i + 5].scale_factor = 1;

                var_w[6 * i + 6].Attribs = null;
                var_w[6 * i + 6].add_offset = 0;
                var_w[6 * i + 6].dimNames[0] = "point_number_" + i;
                var_w[6 * i + 6].name = "intensity_values_" + i;
                var_w[6 * i + 6].nbAttribs = 0;
                var_w[6 * i + 6].nbDims = 1;
                var_w[6 * i + 6].ncPackedDataType = NetCDFInterop.NcType.NC_FLOAT;
                var_w[6 * i + 6].ncType = NetCDFInterop.NcType.NC_FLOAT;
                var_w[6 * i + 6].packedData = false;
                var_w[6 * i + 6].scale_factor = 1;
            }

            // nc_data_w matches var_w slot for slot, so variable i's values go into nc_data_w[i].
            int nbVars = var_w.Length;
            Array.Resize<NetCDF.NetCDF.NcData>(ref nc_data_w, var_w.Length);

            // actual scan number 
            Array.Resize<int>(ref nc_data_w[0].dInt, actual_scan_number.Length);
            // Scan numbers are copied as read, one per input scan, into the single shared
            // variable.
            for (int i = 0; i < actual_scan_number.Length; i++)
            {
                nc_data_w[0].dInt[i] = actual_scan_number[i];
            }


            // For each segment, walks every variable name and fills that segment's six slots. The
            // name only picks the case; the slot written is always 6i+k for the current segment i.
            // The null test lets the first matching name fill the slot, and later names from other
            // segments skip it.
            for (int i = 0; i < numDataSeg; i++)
            {
                var refsize = 0;
                for (int j = 0; j < nbVars; j++)
                {
                    // Keeps the first two underscore parts: scan_acquisition_time_1 becomes
                    // scan_acquisition, and actual_scan_number becomes actual_scan, which matches
                    // no case, so the shared scan-number slot is left as filled above.
                    string[] varName = var_w[j].name.Split('_');
                    string varShortName = varName[0] + "_" + varName[1];

                    switch (varShortName)
                    {
                        case "scan_acquisition":
                            // Filled once per segment: with two segments, both
                            // scan_acquisition_time and scan_acquisition_time_1 reach this case,
                            // and the second finds the slot already set.
                            if (nc_data_w[(i * 6) + 1].dSingle == null)
                            {
                                Array.Resize<float>(ref nc_data_w[(i * 6) + 1].dSingle, uniscan[i]);
                                // refsize is the number of scans in earlier segments: with uniscan
                                // 3 and 4, segment 1 starts at flat scan 3.
                                if (i == 0) refsize = 0;
                                else refsize = uniscan.Take(i).Sum();
                                for (int p = 0; p < uniscan[i]; p++)
                                {
                                    nc_data_w[(i * 6) + 1].dSingle[p] = scan_acquisition_time[refsize + p];
                                }
                            }
                            break;
                        case "scan_index":
                            if (nc_data_w[(i * 6) + 2].dInt == null)
                            {
                                Array.Resize<int>(ref nc_data_w[(i * 6) + 2].dInt, uniscan[i]);
                                if (i == 0) refsize = 0;
                                else refsize = uniscan.Take(i).Sum();
                                for (int p = 0; p < uniscan[i]; p++)
                                {
                                    nc_data_w[(i * 6) + 2].dInt[p] = scan_index[refsize + p];
                                }
                            }
                            break;
                        case "point_count":
                            if (nc_data_w[(i * 6) + 3].dInt == null)
                            {
                                Array.Resize<int>(ref nc_data_w[(i * 6) + 3].dInt, uniscan[i]);
                                if (i == 0) refsize = 0;
                                else refsize = uniscan.Take(i).Sum();
                                for (int p = 0; p < uniscan[i]; p++)
                                {
                                    nc_data_w[(i * 6) + 3].dInt[p] = point_count[refsize + p];
                                }
                            }
                            break;
                        case "total_intensity":
                            if (nc_data_w[(i * 6) + 4].dSingle == null)
                            {
                                Array.Resize<float>(ref nc_data_w[(i * 6) + 4].dSingle, uniscan[i]);
                                if (i == 0) refsize = 0;
                                else refsize = uniscan.Take(i).Sum();
                                for (int p = 0; p < uniscan[i]; p++)
                                {
                                    nc_data_w[(i * 6) + 4].dSingle[p] = total_intensity[refsize + p];
                                }
                            }
                            break;
                        case "mass_values":
                            if (nc_data_w[(i * 6) + 5].dSingle == null)
                            {
                                // The segment's peaks are laid end to end in an array of
                                // unipoint[i] values, the sum of the point counts of its scans.
                                Array.Resize<float>(ref nc_data_w[(i * 6) + 5].dSingle, unipoint[i]);
                                if (i == 0) refsize = 0;
                                else refsize = uniscan.Take(i).Sum();
                                // num marks where the next scan's peaks begin: scans with 3 and 2
                                // peaks fill positions 0 to 2 and then 3 to 4.
                                int num = 0;
                                for (int p = 0; p < uniscan[i]; p++)
                                {
                                    for (int q = 0; q < mass_values[refsize + p].Length; q++)
                                    {
                                        nc_data_w[(i * 6) + 5].dSingle[num + q] = mass_values[refsize + p][q];
                                    }
                                    num = num + mass_values[refsize + p].Length;
                                }
                            }
                            break;
                        case "intensity_values":
                            if (nc_data_w[(i * 6) + 6].dSingle == null)
                            {
                                Array.Resize<float>(ref nc_data_w[(i * 6) + 6].dSingle, unipoint[i]);
                                if (i == 0) refsize = 0;
                                else refsize = uniscan.Take(i).Sum();
                                int num = 0;
                                for (int p = 0; p < uniscan[i]; p++)
                                {
                                    for (int q = 0; q < intensity_values[refsize + p].Length; q++)
                                    {
                                        nc_data_w[(i * 6) + 6].dSingle[num + q] = intensity_values[refsize + p][q];
                                    }
                                    num = num + intensity_values[refsize + p].Length;
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            mass_values = null;
            intensity_values = null;

            //
            // change settings (dimension and variable)
            //
            Array.Resize<NetCDF.NetCDF.NcDimension>(ref nc_header_w.Dims, nbDims);
            // The header built here carries the new dimensions and variables; only the global
            // attributes came from the input.
            for (int i = 0; i < dim_w.Length; i++)
            {
                nc_header_w.Dims[i] = dim_w[i];
            }
            nc_header_w.nbDims = nbDims;




            Array.Resize<NetCDF.NetCDF.NcVariable>(ref nc_header_w.Vars, nbVars);
            for (int i = 0; i < var_w.Length; i++)
            {
                nc_header_w.Vars[i] = var_w[i];
            }
            nc_header_w.nbVars = nbVars;

            // Variables are written in header order, each with nc_data_w at the same index. A
            // failed write closes the output and throws.
            for (int i = 0; i < nc_header_w.nbVars; i++)
            {
                if (NetCDF.NetCDF.writeVariable(fileW, ncid, ref nc_header_w.Vars[i], ref nc_data_w[i]) != 0)
                {
                    NetCDFInterop.NetCDF.nc_close(ncid);
                    throw new Exception("Error while wrighting variable (" + nc_header_w.Vars[i].name + ") in Netcdf file " + fileW);
                }
            }

            nc_data_w = null;
            var_w = null;
            dim_w = null;
            // The output is closed after every variable is written; returning 0 tells the caller
            // the file is done.
            NetCDFInterop.NetCDF.nc_close(ncid);
            return 0;
        }

        /// <summary>
        /// Follows the same read, filter and write path as the float variants, but times,
        /// intensities and peak values stay double from input to output, with float input widened.
        /// It reports 10 once per segment, 20 and 30 for each scan read, 70 after filtering, 80
        /// before writing and 100 at the end. Scans whose start is not below the running point
        /// total get empty arrays instead of a read. The output segment limit is 2^29 points, and
        /// actual_delay_time and actual_run_time_length_ext are rewritten from the first and last
        /// scan times.
        /// </summary>
        private int ProcessMainDouble(string fileR, string fileW, double[] arydblTGTKDScale, CancellationToken token, IProgress<int> progress)
        {
            int ncid_r = 0;
            NetCDF.NetCDF.NcHeader nc_header_r = new NetCDF.NetCDF.NcHeader();
            NetCDF.NetCDF.NcData[] nc_data_r = new NetCDF.NetCDF.NcData[0];
            NetCDF.NetCDF.NcAttribute[] att_r = new NetCDF.NetCDF.NcAttribute[0];
            NetCDF.NetCDF.NcVariable[] var_r = new NetCDF.NetCDF.NcVariable[0];
            NetCDF.NetCDF.NcDimension[] dim_r = new NetCDF.NetCDF.NcDimension[0];

            int[] actual_scan_number = { };
            // Double flat arrays. The output variables for these are declared NC_DOUBLE, so the
            // values are written at the precision they were held.
            double[] scan_acquisition_time = { };
            double[] total_intensity = { };
            int[] scan_index = { };
            int[] point_count = { };
            int[] subcount = { 0 };
            int[] uncount = { 0 };
            double[][] mass_values = null;
            double[][] intensity_values = null;

            int numDataSeg = 0;

            VariablIndex[] varIndex;


            //Open the netCDF file
            if (NetCDFInterop.NetCDF.nc_open(fileR, NetCDFInterop.CreateMode.NC_64BIT_OFFSET, out ncid_r) != 0)
            {
                throw new Exception("Error while opening Netcdf file for data input " + fileR);
            }
            // Read the header of the netcdf file.
            NetCDF.NetCDF.readHeader(fileR, ncid_r, ref nc_header_r);
            Array.Resize<NetCDF.NetCDF.NcAttribute>(ref att_r, nc_header_r.nbAttribs);
            Array.Resize<NetCDF.NetCDF.NcDimension>(ref dim_r, nc_header_r.nbDims);
            Array.Resize<NetCDF.NetCDF.NcVariable>(ref var_r, nc_header_r.nbVars);
            Array.Resize<NetCDF.NetCDF.NcData>(ref nc_data_r, nc_header_r.nbVars);

            for (int i = 0; i < nc_header_r.nbAttribs; i++)
            {
                att_r[i] = nc_header_r.Attribs[i];
            }

            int maxds = 0;
            varIndex = new VariablIndex[nc_header_r.nbVars];
            for (int i = 0; i < nc_header_r.nbVars; i++)
            {
                var_r[i] = nc_header_r.Vars[i];

                varIndex[i].variable_name = var_r[i].name;
                varIndex[i].variable_id = i;
                string[] aryVarName = var_r[i].name.Split('_');
                int vname = 0;
                if (!int.TryParse(aryVarName.Last(), out vname))
                {
                    varIndex[i].data_segment = 0;
                    varIndex[i].variable_type = var_r[i].name;
                }
                else
                {
                    varIndex[i].data_segment = vname;
                    for (int j = 0; j < aryVarName.Length - 1; j++)
                    {
                        if (null == varIndex[i].variable_type)
                        {
                            varIndex[i].variable_type = aryVarName[j];
                        }
                        else
                        {
                            varIndex[i].variable_type = varIndex[i].variable_type + "_" + aryVarName[j];
                        }
                    }
                }
                if (maxds < vname)
                {
                    maxds = vname;
                }

                if (varIndex[i].variable_type == "mass_values" || varIndex[i].variable_type == "intensity_values")
                { }
                else
                {
                    NetCDF.NetCDF.readVariable(fileR, ncid_r, i, ref nc_header_r, ref nc_data_r[i]);
                }

            }

            for (int i = 0; i < nc_header_r.nbDims; i++)
            {
                dim_r[i] = nc_header_r.Dims[i];
            }

            // Looked up by type as in ProcessMain; the last matching variable wins.
            int index = 0;
            for (int i = 0; i < varIndex.Length; i++)
            {
                if (varIndex[i].variable_type == "actual_scan_number") index = varIndex[i].variable_id;
            }
            Array.Resize<int>(ref actual_scan_number, nc_data_r[index].dInt.Length);
            nc_data_r[index].dInt.CopyTo(actual_scan_number, 0);

            List<double[]> mass_values_tmp = new List<double[]>();
            List<double[]> intensity_values_tmp = new List<double[]>();


            // Each input segment's per-scan variables and peaks are merged into the flat arrays in
            // segment order.
            for (int nds = 0; nds <= maxds; nds++)
            {
                // The IDs are reset for each segment, so a variable found for an earlier segment
                // is not reused.
                int ivscan = 0, iti = 0, iscin = 0, ipoc = 0, imv = 0, iiv = 0;
                for (int j = 0; j < varIndex.Length; j++)
                {
                    if (varIndex[j].variable_type == "scan_acquisition_time" && varIndex[j].data_segment == nds) { ivscan = varIndex[j].variable_id; }
                    if (varIndex[j].variable_type == "total_intensity" && varIndex[j].data_segment == nds) { iti = varIndex[j].variable_id; }
                    if (varIndex[j].variable_type == "scan_index" && varIndex[j].data_segment == nds) { iscin = varIndex[j].variable_id; }
                    if (varIndex[j].variable_type == "point_count" && varIndex[j].data_segment == nds) { ipoc = varIndex[j].variable_id; }
                    if (varIndex[j].variable_type == "mass_values" && varIndex[j].data_segment == nds) { imv = varIndex[j].variable_id; }
                    if (varIndex[j].variable_type == "intensity_values" && varIndex[j].data_segment == nds) { iiv = varIndex[j].variable_id; }
                }

                // Float times are widened to double, which is exact; double times are appended as
                // they are.
                double[] scan_acquisition_time_tmp = { };
                NetCDFInterop.NcType datatype = var_r[ivscan].ncType;
                switch (datatype)
                {
                    case NetCDFInterop.NcType.NC_FLOAT:
                        if (nc_data_r[ivscan].dSingle != null)
                        {
                            Array.Resize<double>(ref scan_acquisition_time_tmp, nc_data_r[ivscan].dSingle.Length);
                            for (int j = 0; j < nc_data_r[ivscan].dSingle.Length; j++)
                            {
                                scan_acquisition_time_tmp[j] = nc_data_r[ivscan].dSingle[j];
                            }
                            scan_acquisition_time = scan_acquisition_time.Concat(scan_acquisition_time_tmp).ToArray();
                        }
                        break;
                    case NetCDFInterop.NcType.NC_DOUBLE:
                        if (nc_data_r[ivscan].dDouble != null)
                        {
                            scan_acquisition_time = scan_acquisition_time.Concat(nc_data_r[ivscan].dDouble).ToArray();
                        }
                        break;
                    default:
                        break;
                }

                // Totals follow the same widening rule as the times.
                double[] total_intensity_tmp = { };
                datatype = var_r[iti].ncType;
                switch (datatype)
                {
                    case NetCDFInterop.NcType.NC_FLOAT:
                        if (nc_data_r[iti].dSingle != null)
                        {
                            Array.Resize<double>(ref total_intensity_tmp, nc_data_r[iti].dSingle.Length);
                            for (int j = 0; j < nc_data_r[iti].dSingle.Length; j++)
                            {
                                total_intensity_tmp[j] = nc_data_r[iti].dSingle[j];
                            }
                            total_intensity = total_intensity.Concat(total_intensity_tmp).ToArray();
                        }
                        break;
                    case NetCDFInterop.NcType.NC_DOUBLE:
                        if (nc_data_r[iti].dDouble != null)
                        {
                            total_intensity = total_intensity.Concat(nc_data_r[iti].dDouble).ToArray();
                        }
                        break;
                    default:
                        break;
                }

                // Starts and lengths stay relative to their own segment's peak arrays. They drive
                // the reads below and are later replaced by the filter.
                scan_index = scan_index.Concat(nc_data_r[iscin].dInt).ToArray();
                point_count = point_count.Concat(nc_data_r[ipoc].dInt).ToArray();


                // sumpr is the point total over all segments appended so far, and a scan whose
                // start is not below it has nothing to read. With point counts 3, 2, 0 and starts
                // 0, 3, 5, the total is 5, so the third scan gets empty arrays and no read.
                int sumpr = point_count.Sum();
                double[] emptyScan = { };
                // Reported once per segment, before its scans are read.
                progress.Report(10);

                // read data segment
                for (int j = 0; j < nc_data_r[iscin].dInt.Length; j++)
                {
                    subcount[0] = nc_data_r[iscin].dInt[j];
                    uncount[0] = nc_data_r[ipoc].dInt[j];

                    if (subcount[0] < sumpr)
                    {
                        NetCDF.NetCDF.readVariableSubSample(fileR, ncid_r, imv, ref nc_header_r, ref nc_data_r[imv], ref subcount, ref uncount);
                        NetCDF.NetCDF.readVariableSubSample(fileR, ncid_r, iiv, ref nc_header_r, ref nc_data_r[iiv], ref subcount, ref uncount);

                        // Mass values
                        double[] mzs_tmp = null;
                        datatype = var_r[imv].ncType;
                        switch (datatype)
                        {
                            case NetCDFInterop.NcType.NC_FLOAT:
                                if (nc_data_r[imv].dSingle != null)
                                {
                                    Array.Resize<double>(ref mzs_tmp, nc_data_r[imv].dSingle.Length);
                                    for (int k = 0; k < nc_data_r[imv].dSingle.Length; k++)
                                    {
                                        mzs_tmp[k] = nc_data_r[imv].dSingle[k];
                                    }
                                }
                                break;
                            case NetCDFInterop.NcType.NC_DOUBLE:
                                if (nc_data_r[imv].dDouble != null)
                                {
                                    Array.Resize<double>(ref mzs_tmp, nc_data_r[imv].dDouble.Length);
                                    for (int k = 0; k < nc_data_r[imv].dDouble.Length; k++)
                                    {
                                        mzs_tmp[k] = nc_data_r[imv].dDouble[k];
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                        mass_values_tmp.Add(mzs_tmp);
                        // Reported twice for every scan read, so the bar moves between 20 and 30
                        // while peaks are being read.
                        progress.Report(20);

                        double[] ints_tmp = null;
                        datatype = var_r[iiv].ncType;
                        switch (datatype)
                        {
                            case NetCDFInterop.NcType.NC_FLOAT:
                                if (nc_data_r[iiv].dSingle != null)
                                {
                                    Array.Resize<double>(ref ints_tmp, nc_data_r[iiv].dSingle.Length);
                                    for (int k = 0; k < nc_data_r[iiv].dSingle.Length; k++)
                                    {
                                        ints_tmp[k] = nc_data_r[iiv].dSingle[k];
                                    }
                                }
                                break;
                            case NetCDFInterop.NcType.NC_DOUBLE:
                                if (nc_data_r[iiv].dDouble != null)
                                {
                                    Array.Resize<double>(ref ints_tmp, nc_data_r[iiv].dDouble.Length);
                                    for (int k = 0; k < nc_data_r[iiv].dDouble.Length; k++)
                                    {
                                        ints_tmp[k] = nc_data_r[iiv].dDouble[k];
                                    }
                                }
                                break;
                            default:
                                break;
                        }

                        intensity_values_tmp.Add(ints_tmp);
                        progress.Report(30);
                    }
                    else
                    {
                        // Both lists receive the same shared empty array, so the scan keeps an
                        // entry and positions stay in line with scan_index and point_count.
                        mass_values_tmp.Add(emptyScan);
                        intensity_values_tmp.Add(emptyScan);
                    }
                }
            }


            // One entry per input scan, read or empty, so positions match scan_index and
            // point_count.
            Array.Resize<double[]>(ref mass_values, mass_values_tmp.Count);
            mass_values = mass_values_tmp.ToArray();
            mass_values_tmp.Clear();

            Array.Resize<double[]>(ref intensity_values, intensity_values_tmp.Count);
            intensity_values = intensity_values_tmp.ToArray();
            intensity_values_tmp.Clear();

            var_r = null;
            dim_r = null;
            nc_data_r = null;

            NetCDFInterop.NetCDF.nc_close(ncid_r);

            // Filtering replaces the index, count, total and peak arrays. The times stay one per
            // input scan and are used below for the timing attributes.
            KendrickMassProcess(ref actual_scan_number, ref scan_acquisition_time, ref total_intensity, ref scan_index, ref point_count, ref mass_values, ref intensity_values, arydblTGTKDScale);
            progress.Report(70);

            // 2^29
            int sizeMax = 536870912;
            // Packs scans into output segments that close below 2^29 points. With 300,000,000
            // points per scan, scans 0 and 1 reach 600,000,000; at scan 2 the total is over the
            // limit, so the segment closes with 1 scan and 300,000,000 points, and scan 1 starts
            // the next segment.
            int maxScanSize = 0, curScanSize = 0, calSeg = 0;
            List<int> uniscan = new List<int>();
            List<int> unipoint = new List<int>();

            for (int i = 0; i < point_count.Length; i++)
            {
                if (curScanSize < sizeMax)
                {
                    curScanSize = curScanSize + point_count[i];
                    maxScanSize += 1;
                }
                else
                {
                    calSeg = calSeg + 1;
                    // The last scan counted pushed the total over the limit, so it is taken off
                    // both the scan count and the point total before the segment is stored.
                    uniscan.Add(maxScanSize - 1);
                    unipoint.Add(curScanSize - point_count[i - 1]);

                    maxScanSize = 0;
                    curScanSize = 0;
                    // Stepping the index back two makes the loop start the next segment with the
                    // scan that was taken off.
                    i -= 2;
                }
            }

            // The segment still open when the loop ends is stored too, so there is at least one
            // output segment.
            uniscan.Add(maxScanSize);
            unipoint.Add(curScanSize);
            numDataSeg = uniscan.Count;


            int ncid = 0;
            NetCDF.NetCDF.NcHeader nc_header_w = new NetCDF.NetCDF.NcHeader();
            NetCDF.NetCDF.NcData[] nc_data_w = new NetCDF.NetCDF.NcData[0];
            NetCDF.NetCDF.NcVariable[] var_w = new NetCDF.NetCDF.NcVariable[0];
            NetCDF.NetCDF.NcDimension[] dim_w = new NetCDF.NetCDF.NcDimension[0];

            if (System.IO.File.Exists(fileW)) { System.IO.File.Delete(fileW); }
            if (NetCDFInterop.NetCDF.nc_create(fileW, NetCDFInterop.CreateMode.NC_64BIT_OFFSET, out ncid) != 0)
            {
                throw new Exception("Error while creating Netcdf file " + fileW);
            }
            // Array.Resize creates the attribute array from null here, with one slot per input
            // attribute, in input order.
            Array.Resize<NetCDF.NetCDF.NcAttribute>(ref nc_header_w.Attribs, att_r.Length);
            for (int i = 0; i < att_r.Length; i++)
            {
                // The timing attributes are rewritten from the first and last scan times, and all
                // others are copied. The new values are stored as text from ToString, which
                // formats with the current culture.
                string attName = att_r[i].name;
                switch (attName)
                {
                    case "actual_delay_time":
                        nc_header_w.Attribs[i] = att_r[i]; nc_header_w.Attribs[i].Value = scan_acquisition_time[0].ToString();
                        break;
                    case "actual_run_time_length_ext":
                        nc_header_w.Attribs[i] = att_r[i]; nc_header_w.Attribs[i].Value = scan_acquisition_time.Last().ToString();
                        break;
                    default:
                        nc_header_w.Attribs[i] = att_r[i];
                        break;
                }
            }
            nc_header_w.nbAttribs = att_r.Length;
            for (int i = 0; i < nc_header_w.nbAttribs; i++)
            {
                NetCDF.NetCDF.writeAttribute(fileW, ncid, NetCDFInterop.NetCDF.NC_GLOBAL, ref nc_header_w.Attribs[i]);
            }

            Array.Resize<NetCDF.NetCDF.NcDimension>(ref dim_w, 2 * numDataSeg);
            for (int i = 0; i < numDataSeg; i++)
            {
                if (i == 0)
                {
                    dim_w[0].name = "scan_number"; dim_w[0].Value = uniscan[i];
                    dim_w[1].name = "point_number"; dim_w[1].Value = unipoint[i];
                }
                else
                {
                    dim_w[2 * i].name = "scan_number_" + i; dim_w[2 * i].Value = uniscan[i];
                    dim_w[(2 * i) + 1].name = "point_number_" + i; dim_w[(2 * i) + 1].Value = unipoint[i];
                }
            }

            // All dimensions are defined before the variables that name them are written below.
            int nbDims = dim_w.Length;
            for (int i = 0; i < dim_w.Length; i++)
            {
                NetCDF.NetCDF.defineDimension(fileW, ncid, ref dim_w[i]);
            }

            Array.Resize<NetCDF.NetCDF.NcVariable>(ref var_w, 1 + 6 * numDataSeg);

            for (int i = 0; i < var_w.Length; i++)
            {
                Array.Resize<string>(ref var_w[i].dimNames, 1);
            }


            var_w[0].Attribs = null;
            var_w[0].add_offset = 0;
            var_w[0].dimNames[0] = "scan_number";
            var_w[0].name = "actual_scan_number";
            var_w[0].nbAttribs = 0;
            var_w[0].nbDims = 1;
            var_w[0].ncPackedDataType = NetCDFInterop.NcType.NC_INT;
            var_w[0].ncType = NetCDFInterop.NcType.NC_INT;
            var_w[0].packedData = false;
            var_w[0].scale_factor = 1;


            var_w[1].Attribs = null;
            var_w[1].add_offset = 0;
            var_w[1].dimNames[0] = "scan_number";
            var_w[1].name = "scan_acquisition_time";
            var_w[1].nbAttribs = 0;
            var_w[1].nbDims = 1;
            // Times, totals and peak arrays are declared NC_DOUBLE here, matching the double
            // arrays filled into dDouble below.
            var_w[1].ncPackedDataType = NetCDFInterop.NcType.NC_DOUBLE;
            var_w[1].ncType = NetCDFInterop.NcType.NC_DOUBLE;
            var_w[1].packedData = false;
            var_w[1].scale_factor = 1;

            var_w[2].Attribs = null;
            var_w[2].add_offset = 0;
            var_w[2].dimNames[0] = "scan_number";
            var_w[2].name = "scan_index";
            var_w[2].nbAttribs = 0;
            var_w[2].nbDims = 1;
            var_w[2].ncPackedDataType = NetCDFInterop.NcType.NC_INT;
            var_w[2].ncType = NetCDFInterop.NcType.NC_INT;
            var_w[2].packedData = false;
            var_w[2].scale_factor = 1;

            var_w[3].Attribs = null;
            var_w[3].add_offset = 0;
            var_w[3].dimNames[0] = "scan_number";
            var_w[3].name = "point_count";
            var_w[3].nbAttribs = 0;
            var_w[3].nbDims = 1;
            var_w[3].ncPackedDataType = NetCDFInterop.NcType.NC_INT;
            var_w[3].ncType = NetCDFInterop.NcType.NC_INT;
            var_w[3].packedData = false;
            var_w[3].scale_factor = 1;


            var_w[4].Attribs = null;
            var_w[4].add_offset = 0;
            var_w[4].dimNames[0] = "scan_number";
            var_w[4].name = "total_intensity";
            var_w[4].nbAttribs = 0;
            var_w[4].nbDims = 1;
            var_w[4].ncPackedDataType = NetCDFInterop.NcType.NC_DOUBLE;
            var_w[4].ncType = NetCDFInterop.NcType.NC_DOUBLE;
            var_w[4].packedData = false;
            var_w[4].scale_factor = 1;

            var_w[5].Attribs = null;
            var_w[5].add_offset = 0;
            var_w[5].dimNames[0] = "point_number";
            var_w[5].name = "mass_values";
            var_w[5].nbAttribs = 0;
            var_w[5].nbDims = 1;
            var_w[5].ncPackedDataType = NetCDFInterop.NcType.NC_DOUBLE;
            var_w[5].ncType = NetCDFInterop.NcType.NC_DOUBLE;
            var_w[5].packedData = false;
            var_w[5].scale_factor = 1;

            var_w[6].Attribs = null;
            var_w[6].add_offset = 0;
            var_w[6].dimNames[0] = "point_number";
            var_w[6].name = "intensity_values";
            var_w[6].nbAttribs = 0;
            var_w[6].nbDims = 1;
            var_w[6].ncPackedDataType = NetCDFInterop.NcType.NC_DOUBLE;
            var_w[6].ncType = NetCDFInterop.NcType.NC_DOUBLE;
            var_w[6].packedData = false;
            var_w[6].scale_factor = 1;

            // Segments 1 and later repeat the six-variable layout with _i names, all in double.
            for (int i = 1; i < numDataSeg; i++)
            {
                var_w[6 * i + 1].Attribs = null;
                var_w[6 * i + 1].add_offset = 0;
                var_w[6 * i + 1].dimNames[0] = "scan_number_" + i;
                var_w[6 * i + 1].name = "scan_acquisition_time_" + i;
                var_w[6 * i + 1].nbAttribs = 0;
                var_w[6 * i + 1].nbDims = 1;
                var_w[6 * i + 1].ncPackedDataType = NetCDFInterop.NcType.NC_DOUBLE;
                var_w[6 * i + 1].ncType = NetCDFInterop.NcType.NC_DOUBLE;
                var_w[6 * i + 1].packedData = false;
                var_w[6 * i + 1].scale_factor = 1;


                var_w[6 * i + 2].Attribs = null;
                var_w[6 * i + 2].add_offset = 0;
                var_w[6 * i + 2].dimNames[0] = "scan_number_" + i;
                var_w[6 * i + 2].name = "scan_index_" + i;
                var_w[6 * i + 2].nbAttribs = 0;
                var_w[6 * i + 2].nbDims = 1;
                var_w[6 * i + 2].ncPackedDataType = NetCDFInterop.NcType.NC_INT;
                var_w[6 * i + 2].ncType = NetCDFInterop.NcType.NC_INT;
                var_w[6 * i + 2].packedData = false;
                var_w[6 * i + 2].scale_factor = 1;

                var_w[6 * i + 3].Attribs = null;
                var_w[6 * i + 3].add_offset = 0;
                var_w[6 * i + 3].dimNames[0] = "scan_number_" + i;
                var_w[6 * i + 3].name = "point_count_" + i;
                var_w[6 * i + 3].nbAttribs = 0;
                var_w[6 * i + 3].nbDims = 1;
                var_w[6 * i + 3].ncPackedDataType = NetCDFInterop.NcType.NC_INT;
                var_w[6 * i + 3].ncType = NetCDFInterop.NcType.NC_INT;
                var_w[6 * i + 3].packedData = false;
                var_w[6 * i + 3].scale_factor = 1;

                var_w[6 * i + 4].Attribs = null;
                var_w[6 * i + 4].add_offset = 0;
                var_w[6 * i + 4].dimNames[0] = "scan_number_" + i;
                var_w[6 * i + 4].name = "total_intensity_" + i;
                var_w[6 * i + 4].nbAttribs = 0;
                var_w[6 * i + 4].nbDims = 1;
                var_w[6 * i + 4].ncPackedDataType = NetCDFInterop.NcType.NC_DOUBLE;
                var_w[6 * i + 4].ncType = NetCDFInterop.NcType.NC_DOUBLE;
                var_w[6 * i + 4].packedData = false;
                var_w[6 * i + 4].scale_factor = 1;

                var_w[6 * i + 5].Attribs = null;
                var_w[6 * i + 5].add_offset = 0;
                var_w[6 * i + 5].dimNames[0] = "point_number_" + i;
                var_w[6 * i + 5].name = "mass_values_" + i;
                var_w[6 * i + 5].nbAttribs = 0;
                var_w[6 * i + 5].nbDims = 1;
                var_w[6 * i + 5].ncPackedDataType = NetCDFInterop.NcType.NC_DOUBLE;
                var_w[6 * i + 5].ncType = NetCDFInterop.NcType.NC_DOUBLE;
                var_w[6 * i + 5].packedData = false;
                var_w[6 * i + 5].scale_factor = 1;

                var_w[6 * i + 6].Attribs = null;
                var_w[6 * i + 6].add_offset = 0;
                var_w[6 * i + 6].dimNames[0] = "point_number_" + i;
                var_w[6 * i + 6].name = "intensity_values_" + i;
                var_w[6 * i + 6].nbAttribs = 0;
                var_w[6 * i + 6].nbDims = 1;
                var_w[6 * i + 6].ncPackedDataType = NetCDFInterop.NcType.NC_DOUBLE;
                var_w[6 * i + 6].ncType = NetCDFInterop.NcType.NC_DOUBLE;
                var_w[6 * i + 6].packedData = false;
                var_w[6 * i + 6].scale_factor = 1;
            }

            int nbVars = var_w.Length;
            Array.Resize<NetCDF.NetCDF.NcData>(ref nc_data_w, var_w.Length);


            //
            // write settings (data segment)
            //

            // actual scan number 
            Array.Resize<int>(ref nc_data_w[0].dInt, actual_scan_number.Length);
            // One scan number per input scan goes into the shared variable.
            for (int i = 0; i < actual_scan_number.Length; i++)
            {
                nc_data_w[0].dInt[i] = actual_scan_number[i];
            }


            // Fills dDouble or dInt for each segment's six slots. The null test on a slot's array
            // makes each slot fill once, even though the names of every segment reach the same
            // case.
            for (int i = 0; i < numDataSeg; i++)
            {
                var refsize = 0;
                for (int j = 0; j < nbVars; j++)
                {
                    string[] varName = var_w[j].name.Split('_');
                    string varShortName = varName[0] + "_" + varName[1];

                    switch (varShortName)
                    {
                        case "scan_acquisition":
                            if (nc_data_w[(i * 6) + 1].dDouble == null)
                            {
                                // refsize, the number of scans in earlier segments, is recomputed
                                // in each case and is 0 for segment 0.
                                Array.Resize<double>(ref nc_data_w[(i * 6) + 1].dDouble, uniscan[i]);
                                if (i == 0) refsize = 0;
                                else refsize = uniscan.Take(i).Sum();
                                for (int p = 0; p < uniscan[i]; p++)
                                {
                                    nc_data_w[(i * 6) + 1].dDouble[p] = scan_acquisition_time[refsize + p];
                                }
                            }
                            break;
                        case "scan_index":
                            if (nc_data_w[(i * 6) + 2].dInt == null)
                            {
                                Array.Resize<int>(ref nc_data_w[(i * 6) + 2].dInt, uniscan[i]);
                                if (i == 0) refsize = 0;
                                else refsize = uniscan.Take(i).Sum();
                                for (int p = 0; p < uniscan[i]; p++)
                                {
                                    nc_data_w[(i * 6) + 2].dInt[p] = scan_index[refsize + p];
                                }
                            }
                            break;
                        case "point_count":
                            if (nc_data_w[(i * 6) + 3].dInt == null)
                            {
                                Array.Resize<int>(ref nc_data_w[(i * 6) + 3].dInt, uniscan[i]);
                                if (i == 0) refsize = 0;
                                else refsize = uniscan.Take(i).Sum();
                                for (int p = 0; p < uniscan[i]; p++)
                                {
                                    nc_data_w[(i * 6) + 3].dInt[p] = point_count[refsize + p];
                                }
                            }
                            break;
                        case "total_intensity":
                            if (nc_data_w[(i * 6) + 4].dDouble == null)
                            {
                                Array.Resize<double>(ref nc_data_w[(i * 6) + 4].dDouble, uniscan[i]);
                                if (i == 0) refsize = 0;
                                else refsize = uniscan.Take(i).Sum();
                                for (int p = 0; p < uniscan[i]; p++)
                                {
                                    nc_data_w[(i * 6) + 4].dDouble[p] = total_intensity[refsize + p];
                                }
                            }
                            break;
                        case "mass_values":
                            if (nc_data_w[(i * 6) + 5].dDouble == null)
                            {
                                // unipoint[i] is the sum of this segment's kept point counts, so
                                // the peaks of its scans fill the array exactly.
                                Array.Resize<double>(ref nc_data_w[(i * 6) + 5].dDouble, unipoint[i]);
                                if (i == 0) refsize = 0;
                                else refsize = uniscan.Take(i).Sum();
                                int num = 0;
                                for (int p = 0; p < uniscan[i]; p++)
                                {
                                    for (int q = 0; q < mass_values[refsize + p].Length; q++)
                                    {
                                        nc_data_w[(i * 6) + 5].dDouble[num + q] = mass_values[refsize + p][q];
                                    }
                                    num = num + mass_values[refsize + p].Length;
                                }
                            }
                            break;
                        case "intensity_values":
                            if (nc_data_w[(i * 6) + 6].dDouble == null)
                            {
                                // Intensities are laid out exactly like the masses above, so
                                // position n in both arrays is the same peak.
                                Array.Resize<double>(ref nc_data_w[(i * 6) + 6].dDouble, unipoint[i]);
                                if (i == 0) refsize = 0;
                                else refsize = uniscan.Take(i).Sum();
                                int num = 0;
                                for (int p = 0; p < uniscan[i]; p++)
                                {
                                    for (int q = 0; q < intensity_values[refsize + p].Length; q++)
                                    {
                                        nc_data_w[(i * 6) + 6].dDouble[num + q] = intensity_values[refsize + p][q];
                                    }
                                    num = num + intensity_values[refsize + p].Length;
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            // The flat arrays are dropped once their values are copied into the write buffers.
            scan_acquisition_time = null;
            scan_index = null;
            point_count = null;
            total_intensity = null;
            mass_values = null;
            intensity_values = null;

            //
            // change settings (dimension and variable)
            //

            Array.Resize<NetCDF.NetCDF.NcDimension>(ref nc_header_w.Dims, nbDims);
            // The header's dimension and variable lists are rebuilt from dim_w and var_w before
            // writing, since writeVariable is given the header's entries.
            for (int i = 0; i < dim_w.Length; i++)
            {
                nc_header_w.Dims[i] = dim_w[i];
            }
            nc_header_w.nbDims = nbDims;




            Array.Resize<NetCDF.NetCDF.NcVariable>(ref nc_header_w.Vars, nbVars);
            for (int i = 0; i < var_w.Length; i++)
            {
                nc_header_w.Vars[i] = var_w[i];
            }
            nc_header_w.nbVars = nbVars;
            // 80 is reported before the variable writes begin.
            progress.Report(80);
            for (int i = 0; i < nc_header_w.nbVars; i++)
            {
                if (NetCDF.NetCDF.writeVariable(fileW, ncid, ref nc_header_w.Vars[i], ref nc_data_w[i]) != 0)
                {
                    NetCDFInterop.NetCDF.nc_close(ncid);
                    throw new Exception("Error while wrighting variable (" + nc_header_w.Vars[i].name + ") in Netcdf file " + fileW);
                }
            }
            // 100 is reported only after every variable write has returned 0.
            progress.Report(100);

            nc_data_w = null;
            var_w = null;
            dim_w = null;
            NetCDFInterop.NetCDF.nc_close(ncid);
            return 0;
        }

        /// <summary>
        /// This matches ProcessMainDouble, but every time, intensity and mass value is stored and
        /// written as float. Double input is narrowed by casting. Unlike it, this checks the token
        /// before each scan it reads and before it writes, and returns 1, writing nothing, once it
        /// is cancelled. KendrickMassProcess stops at the next scan once _cts is cancelled.
        /// </summary>
        private int ProcessMainFloat(string fileR, string fileW, double[] arydblTGTKDScale, CancellationToken token, IProgress<int> progress)
        {
            int ncid_r = 0;
            NetCDF.NetCDF.NcHeader nc_header_r = new NetCDF.NetCDF.NcHeader();
            NetCDF.NetCDF.NcData[] nc_data_r = new NetCDF.NetCDF.NcData[0];
            NetCDF.NetCDF.NcAttribute[] att_r = new NetCDF.NetCDF.NcAttribute[0];
            NetCDF.NetCDF.NcVariable[] var_r = new NetCDF.NetCDF.NcVariable[0];
            NetCDF.NetCDF.NcDimension[] dim_r = new NetCDF.NetCDF.NcDimension[0];

            int[] actual_scan_number = { };
            float[] scan_acquisition_time = { };
            float[] total_intensity = { };
            int[] scan_index = { };
            int[] point_count = { };
            int[] subcount = { 0 };
            int[] uncount = { 0 };
            float[][] mass_values = null;
            float[][] intensity_values = null;

            int numDataSeg = 0;

            VariablIndex[] varIndex;


            //Open the netCDF file
            if (NetCDFInterop.NetCDF.nc_open(fileR, NetCDFInterop.CreateMode.NC_64BIT_OFFSET, out ncid_r) != 0)
            {
                throw new Exception("Error while opening Netcdf file for data input " + fileR);
            }
            // Read the header of the netcdf file.
            NetCDF.NetCDF.readHeader(fileR, ncid_r, ref nc_header_r);
            Array.Resize<NetCDF.NetCDF.NcAttribute>(ref att_r, nc_header_r.nbAttribs);
            Array.Resize<NetCDF.NetCDF.NcDimension>(ref dim_r, nc_header_r.nbDims);
            Array.Resize<NetCDF.NetCDF.NcVariable>(ref var_r, nc_header_r.nbVars);
            Array.Resize<NetCDF.NetCDF.NcData>(ref nc_data_r, nc_header_r.nbVars);

            for (int i = 0; i < nc_header_r.nbAttribs; i++)
            {
                att_r[i] = nc_header_r.Attribs[i];
            }

            int maxds = 0;
            varIndex = new VariablIndex[nc_header_r.nbVars];
            // Uses the same name parsing as the other variants: a trailing whole number is the
            // segment, and the rest is the type.
            for (int i = 0; i < nc_header_r.nbVars; i++)
            {
                var_r[i] = nc_header_r.Vars[i];

                varIndex[i].variable_name = var_r[i].name;
                varIndex[i].variable_id = i;
                string[] aryVarName = var_r[i].name.Split('_');
                int vname = 0;
                if (!int.TryParse(aryVarName.Last(), out vname))
                {
                    varIndex[i].data_segment = 0;
                    varIndex[i].variable_type = var_r[i].name;
                }
                else
                {
                    varIndex[i].data_segment = vname;
                    for (int j = 0; j < aryVarName.Length - 1; j++)
                    {
                        if (null == varIndex[i].variable_type)
                        {
                            varIndex[i].variable_type = aryVarName[j];
                        }
                        else
                        {
                            varIndex[i].variable_type = varIndex[i].variable_type + "_" + aryVarName[j];
                        }
                    }
                }
                if (maxds < vname)
                {
                    maxds = vname;
                }

                // The peak variables are skipped here and read scan by scan, after the token
                // check, in the loop below.
                if (varIndex[i].variable_type == "mass_values" || varIndex[i].variable_type == "intensity_values")
                { }
                else
                {
                    NetCDF.NetCDF.readVariable(fileR, ncid_r, i, ref nc_header_r, ref nc_data_r[i]);
                }

            }

            for (int i = 0; i < nc_header_r.nbDims; i++)
            {
                dim_r[i] = nc_header_r.Dims[i];
            }

            int index = 0;
            for (int i = 0; i < varIndex.Length; i++)
            {
                if (varIndex[i].variable_type == "actual_scan_number") index = varIndex[i].variable_id;
            }
            Array.Resize<int>(ref actual_scan_number, nc_data_r[index].dInt.Length);
            nc_data_r[index].dInt.CopyTo(actual_scan_number, 0);

            List<float[]> mass_values_tmp = new List<float[]>();
            List<float[]> intensity_values_tmp = new List<float[]>();

            // Segments 0 through maxds are merged in order into the flat float arrays.
            for (int nds = 0; nds <= maxds; nds++)
            {
                int ivscan = 0, iti = 0, iscin = 0, ipoc = 0, imv = 0, iiv = 0;
                for (int j = 0; j < varIndex.Length; j++)
                {
                    if (varIndex[j].variable_type == "scan_acquisition_time" && varIndex[j].data_segment == nds) { ivscan = varIndex[j].variable_id; }
                    if (varIndex[j].variable_type == "total_intensity" && varIndex[j].data_segment == nds) { iti = varIndex[j].variable_id; }
                    if (varIndex[j].variable_type == "scan_index" && varIndex[j].data_segment == nds) { iscin = varIndex[j].variable_id; }
                    if (varIndex[j].variable_type == "point_count" && varIndex[j].data_segment == nds) { ipoc = varIndex[j].variable_id; }
                    if (varIndex[j].variable_type == "mass_values" && varIndex[j].data_segment == nds) { imv = varIndex[j].variable_id; }
                    if (varIndex[j].variable_type == "intensity_values" && varIndex[j].data_segment == nds) { iiv = varIndex[j].variable_id; }

                }


                float[] scan_acquisition_time_tmp = { };
                NetCDFInterop.NcType datatype = var_r[ivscan].ncType;
                switch (datatype)
                {
                    case NetCDFInterop.NcType.NC_FLOAT:
                        if (nc_data_r[ivscan].dSingle != null)
                        {

                            scan_acquisition_time = scan_acquisition_time.Concat(nc_data_r[ivscan].dSingle).ToArray();
                        }
                        break;
                    case NetCDFInterop.NcType.NC_DOUBLE:
                        if (nc_data_r[ivscan].dDouble != null)
                        {
                            Array.Resize<float>(ref scan_acquisition_time_tmp, nc_data_r[ivscan].dDouble.Length);
                            for (int j = 0; j < nc_data_r[ivscan].dDouble.Length; j++)
                            {
                                scan_acquisition_time_tmp[j] = (float)nc_data_r[ivscan].dDouble[j];
                            }
                            scan_acquisition_time = scan_acquisition_time.Concat(scan_acquisition_time_tmp).ToArray();
                        }
                        break;
                    default:
                        break;
                }

                float[] total_intensity_tmp = { };
                datatype = var_r[iti].ncType;
                switch (datatype)
                {
                    case NetCDFInterop.NcType.NC_FLOAT:
                        if (nc_data_r[iti].dSingle != null)
                        {
                            total_intensity = total_intensity.Concat(nc_data_r[iti].dSingle).ToArray();
                        }
                        break;
                    case NetCDFInterop.NcType.NC_DOUBLE:
                        if (nc_data_r[iti].dDouble != null)
                        {
                            Array.Resize<float>(ref total_intensity_tmp, nc_data_r[iti].dDouble.Length);
                            for (int j = 0; j < nc_data_r[iti].dDouble.Length; j++)
                            {
                                total_intensity_tmp[j] = (float)nc_data_r[iti].dDouble[j];
                            }
                            total_intensity = total_intensity.Concat(total_intensity_tmp).ToArray();
                        }
                        break;
                    default:
                        break;
                }

                // Offsets and lengths are appended raw; the reads below use this segment's own
                // arrays, not the merged ones.
                scan_index = scan_index.Concat(nc_data_r[iscin].dInt).ToArray();
                point_count = point_count.Concat(nc_data_r[ipoc].dInt).ToArray();


                // Running total of points over the segments appended so far, used to skip the read
                // for any scan that starts at or past it.
                int sumpr = point_count.Sum();
                float[] emptyScan = { };
                progress.Report(10);

                // read data segment
                for (int j = 0; j < nc_data_r[iscin].dInt.Length; j++)
                {
                    // Once Cancel is confirmed the input is closed and nothing is written.
                    if (token.IsCancellationRequested)
                    {
                        NetCDFInterop.NetCDF.nc_close(ncid_r);
                        return 1;
                    }
                    subcount[0] = nc_data_r[iscin].dInt[j];
                    uncount[0] = nc_data_r[ipoc].dInt[j];

                    // Only scans whose start lies below the running total are read; the others get
                    // the shared empty array in both lists.
                    if (subcount[0] < sumpr)
                    {
                        NetCDF.NetCDF.readVariableSubSample(fileR, ncid_r, imv, ref nc_header_r, ref nc_data_r[imv], ref subcount, ref uncount);
                        NetCDF.NetCDF.readVariableSubSample(fileR, ncid_r, iiv, ref nc_header_r, ref nc_data_r[iiv], ref subcount, ref uncount);

                        // Mass values
                        float[] mzs_tmp = null;
                        // Masses are copied into a new array, narrowed when stored as double,
                        // before the next scan reads into the same nc_data_r slot.
                        datatype = var_r[imv].ncType;
                        switch (datatype)
                        {
                            case NetCDFInterop.NcType.NC_FLOAT:
                                if (nc_data_r[imv].dSingle != null)
                                {
                                    Array.Resize<float>(ref mzs_tmp, nc_data_r[imv].dSingle.Length);
                                    for (int k = 0; k < nc_data_r[imv].dSingle.Length; k++)
                                    {
                                        mzs_tmp[k] = nc_data_r[imv].dSingle[k];
                                    }
                                }
                                break;
                            case NetCDFInterop.NcType.NC_DOUBLE:
                                if (nc_data_r[imv].dDouble != null)
                                {
                                    Array.Resize<float>(ref mzs_tmp, nc_data_r[imv].dDouble.Length);
                                    for (int k = 0; k < nc_data_r[imv].dDouble.Length; k++)
                                    {
                                        mzs_tmp[k] = (float)nc_data_r[imv].dDouble[k];
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                        mass_values_tmp.Add(mzs_tmp);

                        float[] ints_tmp = null;
                        datatype = var_r[iiv].ncType;
                        switch (datatype)
                        {
                            case NetCDFInterop.NcType.NC_FLOAT:
                                if (nc_data_r[iiv].dSingle != null)
                                {
                                    Array.Resize<float>(ref ints_tmp, nc_data_r[iiv].dSingle.Length);
                                    for (int k = 0; k < nc_data_r[iiv].dSingle.Length; k++)
                                    {
                                        ints_tmp[k] = nc_data_r[iiv].dSingle[k];
                                    }
                                }
                                break;
                            case NetCDFInterop.NcType.NC_DOUBLE:
                                if (nc_data_r[iiv].dDouble != null)
                                {
                                    Array.Resize<float>(ref ints_tmp, nc_data_r[iiv].dDouble.Length);
                                    for (int k = 0; k < nc_data_r[iiv].dDouble.Length; k++)
                                    {
                                        ints_tmp[k] = (float)nc_data_r[iiv].dDouble[k];
                                    }
                                }
                                break;
                            default:
                                break;
                        }

                        intensity_values_tmp.Add(ints_tmp);
                    }
                    else
                    {
                        // The same empty array goes to both lists, so the scan keeps its place and
                        // KendrickMassProcess sees zero peaks for it.
                        mass_values_tmp.Add(emptyScan);
                        intensity_values_tmp.Add(emptyScan);
                    }
                }
                // Reported once a segment: a report per scan floods the UI thread, which then
                // answers no click (Cancel among them) until the run is over.
                progress.Report(30);
            }


            // One entry per scan in read order. The lists are cleared afterwards so their contents
            // can be collected.
            Array.Resize<float[]>(ref mass_values, mass_values_tmp.Count);
            mass_values = mass_values_tmp.ToArray();
            mass_values_tmp.Clear();

            Array.Resize<float[]>(ref intensity_values, intensity_values_tmp.Count);
            intensity_values = intensity_values_tmp.ToArray();
            intensity_values_tmp.Clear();

            var_r = null;
            dim_r = null;
            nc_data_r = null;

            // The input is closed here, before filtering, so the cancel check below has no open
            // file to close.
            NetCDFInterop.NetCDF.nc_close(ncid_r);

            // Runs on this worker thread and polls _cts once per scan. When cancelled, it returns
            // with fewer scans than it was given.
            KendrickMassProcess(ref actual_scan_number, ref scan_acquisition_time, ref total_intensity, ref scan_index, ref point_count, ref mass_values, ref intensity_values, arydblTGTKDScale);
            progress.Report(70);
            // Checked after filtering, so a cancel during filtering also writes nothing. The
            // output has not yet been deleted or created, so an earlier output of the same name
            // stays.
            if (token.IsCancellationRequested) return 1;

            // 2^29
            int sizeMax = 536870912;
            // Packing follows the same 2^29 rule as ProcessMainDouble: a segment closes without
            // the scan that carried its total over the limit, and that scan opens the next
            // segment.
            int maxScanSize = 0, curScanSize = 0, calSeg = 0;
            List<int> uniscan = new List<int>();
            List<int> unipoint = new List<int>();

            for (int i = 0; i < point_count.Length; i++)
            {
                if (curScanSize < sizeMax)
                {
                    curScanSize = curScanSize + point_count[i];
                    maxScanSize += 1;
                }
                else
                {
                    calSeg = calSeg + 1;
                    uniscan.Add(maxScanSize - 1);
                    unipoint.Add(curScanSize - point_count[i - 1]);

                    maxScanSize = 0;
                    curScanSize = 0;
                    i -= 2;
                }
            }

            // Closes the last open segment. numDataSeg is the number of output segments and sets
            // the dimension and variable counts below.
            uniscan.Add(maxScanSize);
            unipoint.Add(curScanSize);
            numDataSeg = uniscan.Count;


            int ncid = 0;
            NetCDF.NetCDF.NcHeader nc_header_w = new NetCDF.NetCDF.NcHeader();
            NetCDF.NetCDF.NcData[] nc_data_w = new NetCDF.NetCDF.NcData[0];
            NetCDF.NetCDF.NcVariable[] var_w = new NetCDF.NetCDF.NcVariable[0];
            NetCDF.NetCDF.NcDimension[] dim_w = new NetCDF.NetCDF.NcDimension[0];

            // An output of the same name is deleted only now, after reading and filtering finished
            // without a cancel.
            if (System.IO.File.Exists(fileW)) { System.IO.File.Delete(fileW); }
            if (NetCDFInterop.NetCDF.nc_create(fileW, NetCDFInterop.CreateMode.NC_64BIT_OFFSET, out ncid) != 0)
            {
                throw new Exception("Error while creating Netcdf file " + fileW);
            }
            // Attributes are copied in input order, and the two timing attributes get new text
            // values.
            Array.Resize<NetCDF.NetCDF.NcAttribute>(ref nc_header_w.Attribs, att_r.Length);
            for (int i = 0; i < att_r.Length; i++)
            {
                string attName = att_r[i].name;
                switch (attName)
                {
                    case "actual_delay_time":
                        // The first and last scan times come from the flat array, so at least one
                        // scan is needed here. The values are written as culture-formatted text.
                        nc_header_w.Attribs[i] = att_r[i]; nc_header_w.Attribs[i].Value = scan_acquisition_time[0].ToString();
                        break;
                    case "actual_run_time_length_ext":
                        nc_header_w.Attribs[i] = att_r[i]; nc_header_w.Attribs[i].Value = scan_acquisition_time.Last().ToString();
                        break;
                    default:
                        nc_header_w.Attribs[i] = att_r[i];
                        break;
                }
            }
            nc_header_w.nbAttribs = att_r.Length;
            for (int i = 0; i < nc_header_w.nbAttribs; i++)
            {
                NetCDF.NetCDF.writeAttribute(fileW, ncid, NetCDFInterop.NetCDF.NC_GLOBAL, ref nc_header_w.Attribs[i]);
            }

            // Each segment gets its own scan and point dimension, so segment i's arrays sit under
            // names ending in _i, the same pattern used to recognise the input's segments.
            Array.Resize<NetCDF.NetCDF.NcDimension>(ref dim_w, 2 * numDataSeg);
            for (int i = 0; i < numDataSeg; i++)
            {
                if (i == 0)
                {
                    dim_w[0].name = "scan_number"; dim_w[0].Value = uniscan[i];
                    dim_w[1].name = "point_number"; dim_w[1].Value = unipoint[i];
                }
                else
                {
                    dim_w[2 * i].name = "scan_number_" + i; dim_w[2 * i].Value = uniscan[i];
                    dim_w[(2 * i) + 1].name = "point_number_" + i; dim_w[(2 * i) + 1].Value = unipoint[i];
                }
            }

            int nbDims = dim_w.Length;
            for (int i = 0; i < dim_w.Length; i++)
            {
                NetCDF.NetCDF.defineDimension(fileW, ncid, ref dim_w[i]);
            }

            // var_w has 1 + 6 × numDataSeg entries, and each gets a one-slot dimension name array
            // before its fields are set.
            Array.Resize<NetCDF.NetCDF.NcVariable>(ref var_w, 1 + 6 * numDataSeg);
            for (int i = 0; i < var_w.Length; i++)
            {
                Array.Resize<string>(ref var_w[i].dimNames, 1);
            }


            var_w[0].Attribs = null;
            var_w[0].add_offset = 0;
            var_w[0].dimNames[0] = "scan_number";
            var_w[0].name = "actual_scan_number";
            var_w[0].nbAttribs = 0;
            var_w[0].nbDims = 1;
            var_w[0].ncPackedDataType = NetCDFInterop.NcType.NC_INT;
            var_w[0].ncType = NetCDFInterop.NcType.NC_INT;
            var_w[0].packedData = false;
            var_w[0].scale_factor = 1;


            var_w[1].Attribs = null;
            var_w[1].add_offset = 0;
            var_w[1].dimNames[0] = "scan_number";
            var_w[1].name = "scan_acquisition_time";
            var_w[1].nbAttribs = 0;
            var_w[1].nbDims = 1;
            // Times, totals and peaks are declared NC_FLOAT here, matching the dSingle arrays
            // filled below; scan indices and counts stay NC_INT.
            var_w[1].ncPackedDataType = NetCDFInterop.NcType.NC_FLOAT;
            var_w[1].ncType = NetCDFInterop.NcType.NC_FLOAT;
            var_w[1].packedData = false;
            var_w[1].scale_factor = 1;


            var_w[2].Attribs = null;
            var_w[2].add_offset = 0;
            var_w[2].dimNames[0] = "scan_number";
            var_w[2].name = "scan_index";
            var_w[2].nbAttribs = 0;
            var_w[2].nbDims = 1;
            var_w[2].ncPackedDataType = NetCDFInterop.NcType.NC_INT;
            var_w[2].ncType = NetCDFInterop.NcType.NC_INT;
            var_w[2].packedData = false;
            var_w[2].scale_factor = 1;

            var_w[3].Attribs = null;
            var_w[3].add_offset = 0;
            var_w[3].dimNames[0] = "scan_number";
            var_w[3].name = "point_count";
            var_w[3].nbAttribs = 0;
            var_w[3].nbDims = 1;
            var_w[3].ncPackedDataType = NetCDFInterop.NcType.NC_INT;
            var_w[3].ncType = NetCDFInterop.NcType.NC_INT;
            var_w[3].packedData = false;
            var_w[3].scale_factor = 1;


            var_w[4].Attribs = null;
            var_w[4].add_offset = 0;
            var_w[4].dimNames[0] = "scan_number";
            var_w[4].name = "total_intensity";
            var_w[4].nbAttribs = 0;
            var_w[4].nbDims = 1;
            var_w[4].ncPackedDataType = NetCDFInterop.NcType.NC_FLOAT;
            var_w[4].ncType = NetCDFInterop.NcType.NC_FLOAT;
            var_w[4].packedData = false;
            var_w[4].scale_factor = 1;


            var_w[5].Attribs = null;
            var_w[5].add_offset = 0;
            var_w[5].dimNames[0] = "point_number";
            var_w[5].name = "mass_values";
            var_w[5].nbAttribs = 0;
            var_w[5].nbDims = 1;
            var_w[5].ncPackedDataType = NetCDFInterop.NcType.NC_FLOAT;
            var_w[5].ncType = NetCDFInterop.NcType.NC_FLOAT;
            var_w[5].packedData = false;
            var_w[5].scale_factor = 1;

            var_w[6].Attribs = null;
            var_w[6].add_offset = 0;
            var_w[6].dimNames[0] = "point_number";
            var_w[6].name = "intensity_values";
            var_w[6].nbAttribs = 0;
            var_w[6].nbDims = 1;
            var_w[6].ncPackedDataType = NetCDFInterop.NcType.NC_FLOAT;
            var_w[6].ncType = NetCDFInterop.NcType.NC_FLOAT;
            var_w[6].packedData = false;
            var_w[6].scale_factor = 1;

            // Segments after the first follow the same layout, with _i on names and dimensions.
            for (int i = 1; i < numDataSeg; i++)
            {
                var_w[6 * i + 1].Attribs = null;
                var_w[6 * i + 1].add_offset = 0;
                var_w[6 * i + 1].dimNames[0] = "scan_number_" + i;
                var_w[6 * i + 1].name = "scan_acquisition_time_" + i;
                var_w[6 * i + 1].nbAttribs = 0;
                var_w[6 * i + 1].nbDims = 1;
                var_w[6 * i + 1].ncPackedDataType = NetCDFInterop.NcType.NC_FLOAT;
                var_w[6 * i + 1].ncType = NetCDFInterop.NcType.NC_FLOAT;
                var_w[6 * i + 1].packedData = false;
                var_w[6 * i + 1].scale_factor = 1;


                var_w[6 * i + 2].Attribs = null;
                var_w[6 * i + 2].add_offset = 0;
                var_w[6 * i + 2].dimNames[0] = "scan_number_" + i;
                var_w[6 * i + 2].name = "scan_index_" + i;
                var_w[6 * i + 2].nbAttribs = 0;
                var_w[6 * i + 2].nbDims = 1;
                var_w[6 * i + 2].ncPackedDataType = NetCDFInterop.NcType.NC_INT;
                var_w[6 * i + 2].ncType = NetCDFInterop.NcType.NC_INT;
                var_w[6 * i + 2].packedData = false;
                var_w[6 * i + 2].scale_factor = 1;

                var_w[6 * i + 3].Attribs = null;
                var_w[6 * i + 3].add_offset = 0;
                var_w[6 * i + 3].dimNames[0] = "scan_number_" + i;
                var_w[6 * i + 3].name = "point_count_" + i;
                var_w[6 * i + 3].nbAttribs = 0;
                var_w[6 * i + 3].nbDims = 1;
                var_w[6 * i + 3].ncPackedDataType = NetCDFInterop.NcType.NC_INT;
                var_w[6 * i + 3].ncType = NetCDFInterop.NcType.NC_INT;
                var_w[6 * i + 3].packedData = false;
                var_w[6 * i + 3].scale_factor = 1;

                var_w[6 * i + 4].Attribs = null;
                var_w[6 * i + 4].add_offset = 0;
                var_w[6 * i + 4].dimNames[0] = "scan_number_" + i;
                var_w[6 * i + 4].name = "total_intensity_" + i;
                var_w[6 * i + 4].nbAttribs = 0;
                var_w[6 * i + 4].nbDims = 1;
                var_w[6 * i + 4].ncPackedDataType = NetCDFInterop.NcType.NC_FLOAT;
                var_w[6 * i + 4].ncType = NetCDFInterop.NcType.NC_FLOAT;
                var_w[6 * i + 4].packedData = false;
                var_w[6 * i + 4].scale_factor = 1;

                var_w[6 * i + 5].Attribs = null;
                var_w[6 * i + 5].add_offset = 0;
                var_w[6 * i + 5].dimNames[0] = "point_number_" + i;
                var_w[6 * i + 5].name = "mass_values_" + i;
                var_w[6 * i + 5].nbAttribs = 0;
                var_w[6 * i + 5].nbDims = 1;
                var_w[6 * i + 5].ncPackedDataType = NetCDFInterop.NcType.NC_FLOAT;
                var_w[6 * i + 5].ncType = NetCDFInterop.NcType.NC_FLOAT;
                var_w[6 * i + 5].packedData = false;
                var_w[6 * i + 5].scale_factor = 1;

                var_w[6 * i + 6].Attribs = null;
                var_w[6 * i + 6].add_offset = 0;
                var_w[6 * i + 6].dimNames[0] = "point_number_" + i;
                var_w[6 * i + 6].name = "intensity_values_" + i;
                var_w[6 * i + 6].nbAttribs = 0;
                var_w[6 * i + 6].nbDims = 1;
                var_w[6 * i + 6].ncPackedDataType = NetCDFInterop.NcType.NC_FLOAT;
                var_w[6 * i + 6].ncType = NetCDFInterop.NcType.NC_FLOAT;
                var_w[6 * i + 6].packedData = false;
                var_w[6 * i + 6].scale_factor = 1;
            }

            // nc_data_w is sized to match var_w, so data and definitions pair by index in the
            // write loop.
            int nbVars = var_w.Length;
            Array.Resize<NetCDF.NetCDF.NcData>(ref nc_data_w, var_w.Length);


            //
            // write settings (data segment)
            //

            // actual scan number 
            Array.Resize<int>(ref nc_data_w[0].dInt, actual_scan_number.Length);
            // The shared scan-number variable receives every scan number as read.
            for (int i = 0; i < actual_scan_number.Length; i++)
            {
                nc_data_w[0].dInt[i] = actual_scan_number[i];
            }


            // Each segment's slots take data from the flat arrays starting at refsize, the number
            // of scans placed in earlier segments.
            for (int i = 0; i < numDataSeg; i++)
            {
                var refsize = 0;
                for (int j = 0; j < nbVars; j++)
                {
                    string[] varName = var_w[j].name.Split('_');
                    string varShortName = varName[0] + "_" + varName[1];

                    switch (varShortName)
                    {
                        case "scan_acquisition":
                            // The null test lets only the first variable name that reaches this
                            // case fill the current segment's slot.
                            if (nc_data_w[(i * 6) + 1].dSingle == null)
                            {
                                Array.Resize<float>(ref nc_data_w[(i * 6) + 1].dSingle, uniscan[i]);
                                if (i == 0) refsize = 0;
                                else refsize = uniscan.Take(i).Sum();
                                for (int p = 0; p < uniscan[i]; p++)
                                {
                                    nc_data_w[(i * 6) + 1].dSingle[p] = scan_acquisition_time[refsize + p];
                                }
                            }
                            break;
                        case "scan_index":
                            if (nc_data_w[(i * 6) + 2].dInt == null)
                            {
                                Array.Resize<int>(ref nc_data_w[(i * 6) + 2].dInt, uniscan[i]);
                                if (i == 0) refsize = 0;
                                else refsize = uniscan.Take(i).Sum();
                                for (int p = 0; p < uniscan[i]; p++)
                                {
                                    nc_data_w[(i * 6) + 2].dInt[p] = scan_index[refsize + p];
                                }
                            }
                            break;
                        case "point_count":
                            if (nc_data_w[(i * 6) + 3].dInt == null)
                            {
                                Array.Resize<int>(ref nc_data_w[(i * 6) + 3].dInt, uniscan[i]);
                                if (i == 0) refsize = 0;
                                else refsize = uniscan.Take(i).Sum();
                                for (int p = 0; p < uniscan[i]; p++)
                                {
                                    nc_data_w[(i * 6) + 3].dInt[p] = point_count[refsize + p];
                                }
                            }
                            break;
                        case "total_intensity":
                            if (nc_data_w[(i * 6) + 4].dSingle == null)
                            {
                                Array.Resize<float>(ref nc_data_w[(i * 6) + 4].dSingle, uniscan[i]);
                                if (i == 0) refsize = 0;
                                else refsize = uniscan.Take(i).Sum();
                                for (int p = 0; p < uniscan[i]; p++)
                                {
                                    nc_data_w[(i * 6) + 4].dSingle[p] = total_intensity[refsize + p];
                                }
                            }
                            break;
                        case "mass_values":
                            if (nc_data_w[(i * 6) + 5].dSingle == null)
                            {
                                // The segment's peaks go end to end; the array length unipoint[i]
                                // equals the sum of this segment's kept point counts.
                                Array.Resize<float>(ref nc_data_w[(i * 6) + 5].dSingle, unipoint[i]);
                                if (i == 0) refsize = 0;
                                else refsize = uniscan.Take(i).Sum();
                                int num = 0;
                                for (int p = 0; p < uniscan[i]; p++)
                                {
                                    for (int q = 0; q < mass_values[refsize + p].Length; q++)
                                    {
                                        nc_data_w[(i * 6) + 5].dSingle[num + q] = mass_values[refsize + p][q];
                                    }
                                    num = num + mass_values[refsize + p].Length;
                                }
                            }
                            break;
                        case "intensity_values":
                            if (nc_data_w[(i * 6) + 6].dSingle == null)
                            {
                                // Intensities fill the same positions as the masses, scan after
                                // scan.
                                Array.Resize<float>(ref nc_data_w[(i * 6) + 6].dSingle, unipoint[i]);
                                if (i == 0) refsize = 0;
                                else refsize = uniscan.Take(i).Sum();
                                int num = 0;
                                for (int p = 0; p < uniscan[i]; p++)
                                {
                                    for (int q = 0; q < intensity_values[refsize + p].Length; q++)
                                    {
                                        nc_data_w[(i * 6) + 6].dSingle[num + q] = intensity_values[refsize + p][q];
                                    }
                                    num = num + intensity_values[refsize + p].Length;
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            // The flat arrays are dropped now that the write buffers hold their values.
            scan_acquisition_time = null;
            scan_index = null;
            point_count = null;
            total_intensity = null;

            mass_values = null;
            intensity_values = null;

            //
            // change settings (dimension and variable)
            //

            Array.Resize<NetCDF.NetCDF.NcDimension>(ref nc_header_w.Dims, nbDims);
            for (int i = 0; i < dim_w.Length; i++)
            {
                nc_header_w.Dims[i] = dim_w[i];
            }
            nc_header_w.nbDims = nbDims;




            // The header's variables are set from var_w, so writeVariable gets each definition
            // together with its data.
            Array.Resize<NetCDF.NetCDF.NcVariable>(ref nc_header_w.Vars, nbVars);
            for (int i = 0; i < var_w.Length; i++)
            {
                nc_header_w.Vars[i] = var_w[i];
            }
            nc_header_w.nbVars = nbVars;
            // 80 is reported before the variable writes, and 100 after the last one succeeds.
            progress.Report(80);
            for (int i = 0; i < nc_header_w.nbVars; i++)
            {
                // A write error closes the output and throws; btnRun_Click catches the exception,
                // shows the message and stops the list.
                if (NetCDF.NetCDF.writeVariable(fileW, ncid, ref nc_header_w.Vars[i], ref nc_data_w[i]) != 0)
                {
                    NetCDFInterop.NetCDF.nc_close(ncid);
                    throw new Exception("Error while wrighting variable (" + nc_header_w.Vars[i].name + ") in Netcdf file " + fileW);
                }
            }
            progress.Report(100);

            att_r = null;
            dim_w = null;
            var_w = null;
            nc_data_w = null;
            NetCDFInterop.NetCDF.nc_close(ncid);
            // Returning 0 tells btnRun_Click the file is done and the list may go on.
            return 0;
        }

        // Float
        public void KendrickMassProcess(ref int[] int_actual_scan_number, ref float[] flt_scan_acquisition_time, ref float[] flt_total_intensity, ref int[] int_scan_index, ref int[] int_point_count, ref float[][] flt_mass_values, ref float[][] flt_intensity_values, double[] ary_dbl_TGT_KDScale)
        {
            // Builds the filtered scans one by one: the kept peak arrays, their counts, fresh
            // start offsets and totals. At the end it replaces the caller's arrays through the ref
            // parameters. The scan numbers and times passed in are not changed.
            float[] mass_values_kept = null, intensity_values_kept = null;
            List<int> lstscan_index_kept = new List<int>();
            List<int> lstpoint_count_kept = new List<int>();
            List<float> lsttotal_intensity = new List<float>();

            List<float[]> mz_values_tmp_kept = new List<float[]>();
            List<float[]> int_values_tmp_kept = new List<float[]>();

            // The loop stops once Cancel is confirmed for the running file (_cts). The caller then
            // sees the token cancelled and writes nothing.
            for (int i = 0; i < flt_intensity_values.Length && !_cts.IsCancellationRequested; i++)
            {
                // Peaks kept for this scan: threshold peaks first, then the ones the mode picks.
                // When a threshold is set, the order within a scan can therefore differ from the
                // input.
                List<float> mass_values_tmp_kept = new List<float>();
                List<float> intensity_values_tmp_kept = new List<float>();

                // When a threshold is set, peaks above it are added before the mode filters run.
                // bolKept marks them, and the mode filters skip them, so each peak is added once.
                bool[] bolKept = new bool[flt_intensity_values[i].Length];
                // Runs before the mode filters. The test is strictly greater, so a peak equal to
                // intThreshold still goes on to the mode test.
                if (bolThreshold)
                {
                    for (int j = 0; j < flt_intensity_values[i].Length; j++)
                    {
                        if (flt_intensity_values[i][j] > intThreshold)
                        {
                            mass_values_tmp_kept.Add(flt_mass_values[i][j]);
                            intensity_values_tmp_kept.Add(flt_intensity_values[i][j]);
                            bolKept[j] = true;
                        }
                    }
                }
                ////Kendrick mass calculations
                //project kendrick mass on 12/12 mass scale

                double[] UbKDfrac = flt_mass_values[i].Select(elem => Math.Round(elem, 0, MidpointRounding.AwayFromZero) / elem).ToArray();

                //project kendrick mass on 13/12 mass scale

                double[] LbKDfrac = flt_mass_values[i].Select(elem => (Math.Round(elem, 0, MidpointRounding.AwayFromZero) + 1) / elem).ToArray();

                //find highly parbably compounds
                //by counting isobaric compounds in Kendrick spectra
                //that may be  the result of homologous repetitions of the TGT

                int[] HomologSeriesFound = new int[UbKDfrac.Length];

                // Counts, for each peak, how many factor bands its ratios fall into, checking both
                // the rounded-mass ratio and the next-integer ratio; below, only zero versus
                // non-zero matters. With KD_CH2 and 0.03 %, the band is 0.998583721 to
                // 0.999183051: a mass of 100.1 gives 100 / 100.1 = 0.999001, which is inside,
                // while 101 / 100.1 = 1.008991 is not.
                for (int m = 0; m < ary_dbl_TGT_KDScale.Length; m++)
                {
                    for (int n = 0; n < UbKDfrac.Length; n++)
                    {
                        // The bounds are inclusive. The mass is rounded half away from zero, so
                        // 100.5 counts as 101 and gives the ratios 101 / 100.5 and 102 / 100.5.
                        if (UbKDfrac[n] >= ary_dbl_TGT_KDScale[m] - (ary_dbl_TGT_KDScale[m] * dblTolerance / 100) && UbKDfrac[n] <= (ary_dbl_TGT_KDScale[m] + (ary_dbl_TGT_KDScale[m] * dblTolerance / 100)))
                            HomologSeriesFound[n] += 1;
                    }
                    // The second ratio uses the next integer up. A peak can match by either ratio
                    // and against several factors, and each match adds 1.
                    for (int n = 0; n < LbKDfrac.Length; n++)
                    {
                        if (LbKDfrac[n] >= ary_dbl_TGT_KDScale[m] - (ary_dbl_TGT_KDScale[m] * dblTolerance / 100) && LbKDfrac[n] <= (ary_dbl_TGT_KDScale[m] + (ary_dbl_TGT_KDScale[m] * dblTolerance / 100)))
                            HomologSeriesFound[n] += 1;
                    }

                }

                // Extract keeps matched peaks that the threshold has not already added.
                if (bolExtractMode)
                {
                    for (int j = 0; j < HomologSeriesFound.Length; j++)
                    {
                        if (HomologSeriesFound[j] > 0 && !bolKept[j])
                        {
                            mass_values_tmp_kept.Add(flt_mass_values[i][j]);
                            intensity_values_tmp_kept.Add(flt_intensity_values[i][j]);
                        }
                    }
                }
                // Erase keeps unmatched peaks, again skipping threshold peaks so that none is
                // added twice.
                if (bolEraseMode)
                {
                    for (int j = 0; j < HomologSeriesFound.Length; j++)
                    {
                        if (HomologSeriesFound[j] == 0 && !bolKept[j])
                        {
                            mass_values_tmp_kept.Add(flt_mass_values[i][j]);
                            intensity_values_tmp_kept.Add(flt_intensity_values[i][j]);
                        }
                    }
                }
                // Find mode keeps a scan only when every peak in it matched at least one factor.
                // The scan is then copied whole, otherwise nothing from it is kept. A scan with no
                // peaks is kept empty.
                if (bolFindMode && HomologSeriesFound.All(c => c > 0))
                {
                    for (int j = 0; j < HomologSeriesFound.Length; j++)
                    {
                        // Threshold peaks are skipped here because they are already in the lists.
                        if (bolKept[j]) continue;
                        mass_values_tmp_kept.Add(flt_mass_values[i][j]);
                        intensity_values_tmp_kept.Add(flt_intensity_values[i][j]);
                    }
                }

                // ToArray replaces the resized array, so the kept arrays have exactly the kept
                // count, which may be zero; an empty scan still gets an entry.
                mass_values_kept = null;
                Array.Resize<float>(ref mass_values_kept, mass_values_tmp_kept.Count);
                mass_values_kept = mass_values_tmp_kept.ToArray();
                mass_values_tmp_kept.Clear();

                intensity_values_kept = null;
                Array.Resize<float>(ref intensity_values_kept, intensity_values_tmp_kept.Count);
                intensity_values_kept = intensity_values_tmp_kept.ToArray();
                intensity_values_tmp_kept.Clear();

                // The start offset is the sum of the kept counts before this scan, taken before
                // this scan's count is added: kept counts 3, 0, 5 give starts 0, 3, 3.
                lstscan_index_kept.Add(lstpoint_count_kept.Sum());
                lstpoint_count_kept.Add(intensity_values_kept.Length);

                mz_values_tmp_kept.Add(mass_values_kept);
                int_values_tmp_kept.Add(intensity_values_kept);

                // The scan's total is recomputed from the kept intensities, so a scan with nothing
                // kept totals 0.
                lsttotal_intensity.Add(intensity_values_kept.Sum());

            }

            //update the scan_index  new old
            int_scan_index = null;
            // From here the caller's arrays are replaced. When the loop stopped early on a cancel,
            // they hold only the scans processed before it.
            Array.Resize<int>(ref int_scan_index, lstscan_index_kept.Count);
            int_scan_index = lstscan_index_kept.ToArray();
            lstscan_index_kept.Clear();

            //update the point_count  new old
            int_point_count = null;
            Array.Resize<int>(ref int_point_count, lstpoint_count_kept.Count);
            int_point_count = lstpoint_count_kept.ToArray();
            lstpoint_count_kept.Clear();

            //update the total_intensity new  old
            flt_total_intensity = null;
            Array.Resize<float>(ref flt_total_intensity, lsttotal_intensity.Count);
            flt_total_intensity = lsttotal_intensity.ToArray();
            lsttotal_intensity.Clear();

            //update the mass_values new 
            Array.Resize<float[]>(ref flt_mass_values, mz_values_tmp_kept.Count);
            // The peak arrays are replaced last, one per processed scan, so they line up position
            // for position with the new scan_index and point_count.
            flt_mass_values = mz_values_tmp_kept.ToArray();
            mz_values_tmp_kept.Clear();

            //update the intensity_values  same
            Array.Resize<float[]>(ref flt_intensity_values, int_values_tmp_kept.Count);
            flt_intensity_values = int_values_tmp_kept.ToArray();
            int_values_tmp_kept.Clear();
        }

        /// <summary>
        /// Double overload of the filter above, with the same threshold, band, mode and offset
        /// rules. Overload resolution picks it when double arrays are passed, as ProcessMainDouble
        /// does; the float variants get the float overload.
        /// </summary>
        public void KendrickMassProcess(ref int[] int_actual_scan_number, ref double[] dbl_scan_acquisition_time, ref double[] dbl_total_intensity, ref int[] int_scan_index, ref int[] int_point_count, ref double[][] dbl_mass_values, ref double[][] dbl_intensity_values, double[] ary_dbl_TGT_KDScale)
        {
            double[] mass_values_kept = null, intensity_values_kept = null;
            List<int> lstscan_index_kept = new List<int>();
            List<int> lstpoint_count_kept = new List<int>();
            List<double> lsttotal_intensity = new List<double>();

            List<double[]> mz_values_tmp_kept = new List<double[]>();
            List<double[]> int_values_tmp_kept = new List<double[]>();

            // Scans are handled independently: each pass uses only scan i's arrays and the filter
            // settings fields.
            for (int i = 0; i < dbl_intensity_values.Length && !_cts.IsCancellationRequested; i++)
            {
                List<double> mass_values_tmp_kept = new List<double>();
                List<double> intensity_values_tmp_kept = new List<double>();

                // One flag per peak of this scan, set for threshold peaks so the mode tests below
                // pass over them.
                bool[] bolKept = new bool[dbl_intensity_values[i].Length];
                if (bolThreshold)
                {
                    for (int j = 0; j < dbl_intensity_values[i].Length; j++)
                    {
                        // The integer threshold is compared as a double and the test is strictly
                        // greater: with a threshold of 300, a peak of 300.5 is kept and a peak of
                        // 300 is not.
                        if (dbl_intensity_values[i][j] > intThreshold)
                        {
                            mass_values_tmp_kept.Add(dbl_mass_values[i][j]);
                            intensity_values_tmp_kept.Add(dbl_intensity_values[i][j]);
                            bolKept[j] = true;
                        }
                    }
                }
                ////Kendrick mass calculations
                //project kendrick mass on 12/12 mass scale

                double[] UbKDfrac = dbl_mass_values[i].Select(elem => Math.Round(elem, 0, MidpointRounding.AwayFromZero) / elem).ToArray();

                //project kendrick mass on 13/12 mass scale

                double[] LbKDfrac = dbl_mass_values[i].Select(elem => (Math.Round(elem, 0, MidpointRounding.AwayFromZero) + 1) / elem).ToArray();

                //find highly parbably compounds
                //by counting isobaric compounds in Kendrick spectra
                //that may be  the result of homologous repetitions of the TGT

                int[] HomologSeriesFound = new int[UbKDfrac.Length];

                // Each factor's band is factor × (1 ± dblTolerance / 100). With dblTolerance 0 the
                // band shrinks to the factor itself, so only a ratio exactly equal to it counts.
                for (int m = 0; m < ary_dbl_TGT_KDScale.Length; m++)
                {
                    for (int n = 0; n < UbKDfrac.Length; n++)
                    {
                        if (UbKDfrac[n] >= ary_dbl_TGT_KDScale[m] - (ary_dbl_TGT_KDScale[m] * dblTolerance / 100) && UbKDfrac[n] <= (ary_dbl_TGT_KDScale[m] + (ary_dbl_TGT_KDScale[m] * dblTolerance / 100)))
                            HomologSeriesFound[n] += 1;
                    }
                    for (int n = 0; n < LbKDfrac.Length; n++)
                    {
                        if (LbKDfrac[n] >= ary_dbl_TGT_KDScale[m] - (ary_dbl_TGT_KDScale[m] * dblTolerance / 100) && LbKDfrac[n] <= (ary_dbl_TGT_KDScale[m] + (ary_dbl_TGT_KDScale[m] * dblTolerance / 100)))
                            HomologSeriesFound[n] += 1;
                    }

                }

                if (bolExtractMode)
                {
                    for (int j = 0; j < HomologSeriesFound.Length; j++)
                    {
                        if (HomologSeriesFound[j] > 0 && !bolKept[j])
                        {
                            mass_values_tmp_kept.Add(dbl_mass_values[i][j]);
                            intensity_values_tmp_kept.Add(dbl_intensity_values[i][j]);
                        }
                    }
                }
                if (bolEraseMode)
                {
                    for (int j = 0; j < HomologSeriesFound.Length; j++)
                    {
                        if (HomologSeriesFound[j] == 0 && !bolKept[j])
                        {
                            mass_values_tmp_kept.Add(dbl_mass_values[i][j]);
                            intensity_values_tmp_kept.Add(dbl_intensity_values[i][j]);
                        }
                    }
                }
                if (bolFindMode && HomologSeriesFound.All(c => c > 0))
                {
                    for (int j = 0; j < HomologSeriesFound.Length; j++)
                    {
                        if (bolKept[j]) continue;
                        mass_values_tmp_kept.Add(dbl_mass_values[i][j]);
                        intensity_values_tmp_kept.Add(dbl_intensity_values[i][j]);
                    }
                }

                mass_values_kept = null;
                Array.Resize<double>(ref mass_values_kept, mass_values_tmp_kept.Count);
                mass_values_kept = mass_values_tmp_kept.ToArray();
                mass_values_tmp_kept.Clear();

                intensity_values_kept = null;
                Array.Resize<double>(ref intensity_values_kept, intensity_values_tmp_kept.Count);
                intensity_values_kept = intensity_values_tmp_kept.ToArray();
                intensity_values_tmp_kept.Clear();

                // Offsets count kept peaks only, so they index into the filtered peak arrays that
                // the writer lays end to end.
                lstscan_index_kept.Add(lstpoint_count_kept.Sum());
                lstpoint_count_kept.Add(intensity_values_kept.Length);

                mz_values_tmp_kept.Add(mass_values_kept);
                int_values_tmp_kept.Add(intensity_values_kept);

                lsttotal_intensity.Add(intensity_values_kept.Sum());

            }

            //update the scan_index  new old
            int_scan_index = null;
            Array.Resize<int>(ref int_scan_index, lstscan_index_kept.Count);
            int_scan_index = lstscan_index_kept.ToArray();
            lstscan_index_kept.Clear();

            //update the point_count  new old
            int_point_count = null;
            Array.Resize<int>(ref int_point_count, lstpoint_count_kept.Count);
            int_point_count = lstpoint_count_kept.ToArray();
            lstpoint_count_kept.Clear();

            //update the total_intensity new  old
            dbl_total_intensity = null;
            Array.Resize<double>(ref dbl_total_intensity, lsttotal_intensity.Count);
            dbl_total_intensity = lsttotal_intensity.ToArray();
            lsttotal_intensity.Clear();

            //update the mass_values new 
            Array.Resize<double[]>(ref dbl_mass_values, mz_values_tmp_kept.Count);
            dbl_mass_values = mz_values_tmp_kept.ToArray();
            mz_values_tmp_kept.Clear();

            //update the intensity_values  same
            Array.Resize<double[]>(ref dbl_intensity_values, int_values_tmp_kept.Count);
            dbl_intensity_values = int_values_tmp_kept.ToArray();
            int_values_tmp_kept.Clear();
        }

        /// <summary>
        /// Runs on the UI thread while a file is processing, the only time the button is enabled.
        /// Cancelling just sets the flag; the worker sees it at its next check, and the status
        /// changes once that check is reached.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // The prompt blocks only the UI thread, so the worker keeps running until the user
            // answers and the flag is set.
            if (DialogResult.Yes == MessageBox.Show("Are you sure you want to cancel this operation?", "Confirmation", MessageBoxButtons.YesNo))
            {
                _cts.Cancel();
            }
        }

        /// <summary>
        /// Appends the chosen files to the list, one per line, so picking several times builds a
        /// longer list. Each name ends with a line break, which leaves an empty last line that
        /// stops btnRun_Click's loop.
        /// </summary>
        private void btnInput_Click(object sender, EventArgs e)
        {
            openFileDialog1.Title = "Selection of Input Data File";
            openFileDialog1.CheckFileExists = true;
            openFileDialog1.RestoreDirectory = true;
            openFileDialog1.FileName = "";
            // The dialog opens in this folder each time; RestoreDirectory puts the process's
            // current directory back after the dialog closes.
            openFileDialog1.InitialDirectory = @"D:\GCxGC\CDF";
            openFileDialog1.Filter = "netCDF file (*.cdf)|*.cdf|netCDF4 file (*.nc)|*.nc";
            // Multiselect lets one dialog add several files, and the filter offers .cdf and .nc
            // names.
            openFileDialog1.Multiselect = true;

            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                foreach (string str in openFileDialog1.FileNames)
                {
                    txbInput.Text += str + "\r\n";

                }

                btnRun.Enabled = true;
                btnInput.Enabled = true;
                btnCancel.Enabled = false;
                mnuClose.Enabled = true;
            }

            else
            {
                // Closing the dialog without choosing a file clears the whole list, including
                // files added earlier.
                txbInput.Text = "";
            }
            // The status, time and bar are cleared on every visit, whatever the dialog's result.
            lblStatus.Text = "";
            lblLineCount.Text = "";
            lblTime.Text = "";
            progressBar1.Value = 0;
        }
        /// <summary>
        /// Application.Exit closes the form; the menu item is disabled while a file is processing.
        /// </summary>
        private void mnuClose_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        private void frmKDFilter_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The toggle stays in step with the check box because both start off, with the box
        /// unchecked and the text box disabled.
        /// </summary>
        private void chbThreshold_CheckedChanged(object sender, EventArgs e)
        {
            txbThreshold.Enabled = !txbThreshold.Enabled;

        }



        /// <summary>
        /// Runs the files in txbInput one after another. The settings are read once into fields;
        /// then each file gets a fresh CancellationTokenSource and a ProcessMainFloat run on the
        /// thread pool, which the handler awaits so the form keeps responding.
        /// </summary>
        private async void btnRun_Click(object sender, EventArgs e)
        {
            // Snapshot of the lines. The loop below stops at the first empty line, so a blank line
            // in the middle ends the list there.
            string[] tmpFileName_r = new string[txbInput.Lines.Length];
            string ncFileName_w;
            string strTole = "", strMode = "", strTH = "";
            int i, threshold;

            for (i = 0; i < txbInput.Lines.Length; i++)
            {
                tmpFileName_r[i] = txbInput.Lines[i];
            }

            // strMode becomes part of the output name, and one flag is set because the three
            // buttons share a group.
            if (rdbExtract.Checked) { strMode = "Extracted"; bolExtractMode = true; bolEraseMode = false; bolFindMode = false; }
            if (rdbErase.Checked) { strMode = "Erased"; bolExtractMode = false; bolEraseMode = true; bolFindMode = false; }
            if (rdbFind.Checked) { strMode = "Found"; bolExtractMode = false; bolEraseMode = false; bolFindMode = true; }

            // Only these exact strings are accepted: typed text such as 0.030 or 0.03% falls to
            // the default and stops the run. The list also accepts values from 0.2 to 15, which
            // the combo box does not offer but a user can type.
            switch (cmbTolerance.Text)
            {
                case "0":
                    dblTolerance = 0.000; strTole = "IE_0";
                    break;

                case "0.001":
                    dblTolerance = 0.001; strTole = "IE_0.001";
                    break;

                case "0.002":
                    dblTolerance = 0.002; strTole = "IE_0.002";
                    break;

                case "0.003":
                    dblTolerance = 0.003; strTole = "IE_0.003";
                    break;

                case "0.005":
                    dblTolerance = 0.005; strTole = "IE_0.005";
                    break;

                case "0.007":
                    dblTolerance = 0.007; strTole = "IE_0.007";
                    break;

                case "0.01":
                    dblTolerance = 0.010; strTole = "IE_0.01";
                    break;

                case "0.02":
                    dblTolerance = 0.020; strTole = "IE_0.02";
                    break;

                case "0.03":
                    dblTolerance = 0.030; strTole = "IE_0.03";
                    break;

                case "0.05":
                    dblTolerance = 0.050; strTole = "IE_0.05";
                    break;

                case "0.07":
                    dblTolerance = 0.070; strTole = "IE_0.07";
                    break;

                case "0.1":
                    dblTolerance = 0.100; strTole = "IE_0.1";
                    break;

                case "0.2":
                    dblTolerance = 0.200; strTole = "IE_0.2";
                    break;

                case "0.3":
                    dblTolerance = 0.300; strTole = "IE_0.3";
                    break;

                case "0.5":
                    dblTolerance = 0.500; strTole = "IE_0.5";
                    break;

                case "0.7":
                    dblTolerance = 0.700; strTole = "IE_0.7";
                    break;

                case "1":
                    dblTolerance = 1.000; strTole = "IE_1";
                    break;

                case "2":
                    dblTolerance = 2.000; strTole = "IE_2";
                    break;

                case "3":
                    dblTolerance = 3.000; strTole = "IE_3";
                    break;

                case "5":
                    dblTolerance = 5.000; strTole = "IE_5";
                    break;

                case "7":
                    dblTolerance = 7.000; strTole = "IE_7";
                    break;

                case "10":
                    dblTolerance = 10.000; strTole = "IE_10";
                    break;

                case "15":
                    dblTolerance = 15.000; strTole = "IE_15";
                    break;

                default:
                    // No file has been started yet, so returning leaves the form as it was.
                    MessageBox.Show("Please choose Tolerance value(%).");
                    return;
            }

            // Threshold state is reset on every run, so an unchecked box turns it off.
            threshold = 0;
            bolThreshold = false;
            if (chbThreshold.Checked)
            {
                // Only a whole number passes: 300.5 or an empty box shows the message and stops
                // before any file starts.
                if (int.TryParse(txbThreshold.Text, out threshold))
                {
                    bolThreshold = true;
                    intThreshold = threshold;
                    // The raw text goes into the output name, so 0300 is named TH_0300 while it is
                    // compared as 300.
                    strTH = "TH_" + txbThreshold.Text;
                }
                else
                {
                    MessageBox.Show("Please input value for threshold.");
                    return;
                }
            }

            //Molecular type
            if (rdbCH2.Checked)
            {
                strMolecularType = "CH2";
                Array.Resize(ref arydblKDScale, 1);
                arydblKDScale[0] = KD_CH2;
            }

            if (rdbCH.Checked)
            {
                strMolecularType = "CH";
                Array.Resize(ref arydblKDScale, 1);
                arydblKDScale[0] = KD_CH;
            }

            if (rdbCF2.Checked)
            {
                strMolecularType = "CF2";
                Array.Resize(ref arydblKDScale, 1);
                arydblKDScale[0] = KD_CF2;
            }

            if (rdbCF.Checked)
            {
                strMolecularType = "CF";
                Array.Resize(ref arydblKDScale, 1);
                arydblKDScale[0] = KD_CF;
            }

            // Types with isotopes load every combination, three for CCl2 and two for CCl, and a
            // peak matching any one of them counts as found.
            if (rdbCCl2.Checked)
            {
                strMolecularType = "CCl2";
                Array.Resize(ref arydblKDScale, 3);
                arydblKDScale[0] = KD_CCl35Cl35;
                arydblKDScale[1] = KD_CCl35Cl37;
                arydblKDScale[2] = KD_CCl37Cl37;
            }

            if (rdbCCl.Checked)
            {
                strMolecularType = "CCl";
                Array.Resize(ref arydblKDScale, 2);
                arydblKDScale[0] = KD_CCl35;
                arydblKDScale[1] = KD_CCl37;
            }

            if (rdbCBr2.Checked)
            {
                strMolecularType = "CBr2";
                Array.Resize(ref arydblKDScale, 3);
                arydblKDScale[0] = KD_CBr79Br79;
                arydblKDScale[1] = KD_CBr79Br81;
                arydblKDScale[2] = KD_CBr81Br81;
            }
            if (rdbCBr.Checked)
            {
                strMolecularType = "CBr";
                Array.Resize(ref arydblKDScale, 2);
                arydblKDScale[0] = KD_CBr79;
                arydblKDScale[1] = KD_CBr81;
            }
            // The silicon types load nine factors: the three isotope entries, each with its O and
            // O2 variants, in the order the labels list them.
            if (rdbSiMe2.Checked)
            {
                strMolecularType = "SiMe2";
                Array.Resize(ref arydblKDScale, 9);
                arydblKDScale[0] = KD_Si28Me2;
                arydblKDScale[1] = KD_Si29Me2;
                arydblKDScale[2] = KD_Si30Me2;
                arydblKDScale[3] = KD_Si28OMe2;
                arydblKDScale[4] = KD_Si29OMe2;
                arydblKDScale[5] = KD_Si30OMe2;
                arydblKDScale[6] = KD_Si28O2Me2;
                arydblKDScale[7] = KD_Si29O2Me2;
                arydblKDScale[8] = KD_Si30O2Me2;
            }
            if (rdbSiPh2.Checked)
            {
                strMolecularType = "SiPh2";
                Array.Resize(ref arydblKDScale, 9);
                arydblKDScale[0] = KD_Si28Ph2;
                arydblKDScale[1] = KD_Si29Ph2;
                arydblKDScale[2] = KD_Si30Ph2;
                arydblKDScale[3] = KD_Si28OPh2;
                arydblKDScale[4] = KD_Si29OPh2;
                arydblKDScale[5] = KD_Si30OPh2;
                arydblKDScale[6] = KD_Si28O2Ph2;
                arydblKDScale[7] = KD_Si29O2Ph2;
                arydblKDScale[8] = KD_Si30O2Ph2;
            }
            if (rdbSiMePh.Checked)
            {
                strMolecularType = "SiMePh";
                Array.Resize(ref arydblKDScale, 9);
                arydblKDScale[0] = KD_Si28MePh;
                arydblKDScale[1] = KD_Si29MePh;
                arydblKDScale[2] = KD_Si30MePh;
                arydblKDScale[3] = KD_Si28OMePh;
                arydblKDScale[4] = KD_Si29OMePh;
                arydblKDScale[5] = KD_Si30OMePh;
                arydblKDScale[6] = KD_Si28O2MePh;
                arydblKDScale[7] = KD_Si29O2MePh;
                arydblKDScale[8] = KD_Si30O2MePh;
            }

            // Collects one flag per file run: 0 for success, 1 for a cancel or an error.
            List<int> res = new List<int>();
            // Runs until the first empty line; files listed after one are not processed.
            for (i = 0; i < txbInput.Lines.Length && tmpFileName_r[i] != ""; i++)
            {
                string tflr = tmpFileName_r[i];
                // Only the last three characters pick the rule: run1.cdf loses .cdf, run1.nc loses
                // .nc, and any other name, including one ending in upper-case .CDF, keeps its full
                // text before the suffix.
                switch (tflr.Substring(tflr.Length - 3))
                {
                    case "cdf":
                        tflr = tflr.Remove(tflr.Length - 4);
                        break;
                    case ".nc":
                        tflr = tflr.Remove(tflr.Length - 3);
                        break;
                }
                // The settings go into the name: run1.cdf with CH2, Extract, 0.03 and no threshold
                // becomes run1 CH2 Extracted IE_0.03 .cdf, with a space before .cdf when strTH is
                // empty. The output sits beside the input, and an older file of that name is
                // replaced.
                ncFileName_w = tflr + " " + strMolecularType + " " + strMode + " " + strTole + " " + strTH + ".cdf";

                lblStatus.Text = "";
                lblLineCount.Text = "";
                lblTime.Text = "";
                // Run, input selection and Exit are locked for the file, and Cancel is enabled.
                // The mode, tolerance and type fields were already read, so changes to those
                // controls now take effect only on the next run.
                btnRun.Enabled = false;
                btnInput.Enabled = false;
                btnCancel.Enabled = true;
                mnuClose.Enabled = false;
                progressBar1.Value = 0;

                sw.Reset();
                sw.Start();

                // A fresh source per file: a cancel applies to the running file, and the loop then
                // stops at the break below.
                _cts = new CancellationTokenSource();
                CancellationToken token = _cts.Token;

                //スレッドからUIスレッドを操作するためのオブジェクトを用意する
                Progress<int> prog = new Progress<int>(ShowProgress);


                // Starts at 1 so that a thrown exception counts as a stop.
                int resultFlag = 1;
                // 064bit netCDF
                try
                {
                    // ProcessMainFloat runs on a pool thread. The lambda captures i, the method's
                    // loop variable, and because the await finishes before i advances, the worker
                    // reads this file's name.
                    resultFlag = await Task.Run(() =>
                    {
                        return ProcessMainFloat(tmpFileName_r[i], ncFileName_w, arydblKDScale, token, prog);
                    });
                }
                catch (Exception ex)
                {
                    // A file that fails stops the list as a cancelled one does, and its error is shown.
                    MessageBox.Show(ex.Message);
                }

                res.Add(resultFlag);
                // The first 1 stops the list, and the remaining files are left in the text box.
                if (resultFlag == 1) break;
            }

            // Only the first file's result decides whether the status shows Completed and the
            // buttons are enabled again. A cancelled or failed file (1) stops the list, and the
            // buttons are enabled again with the list kept.
            bool stopped = res.Contains(1);
            if (stopped || (res.Count > 0 && res[0] == 0))
            {
                lblStatus.ForeColor = System.Drawing.Color.Blue;
                // _cts here belongs to the file that stopped, so its cancel state tells a user
                // cancel apart from an exception.
                lblStatus.Text = stopped ? (_cts.IsCancellationRequested ? "Canceled!" : "Error!") : "Completed!";
                if (!stopped) txbInput.Text = "";

                btnRun.Enabled = true;
                btnInput.Enabled = true;
                btnCancel.Enabled = false;
                mnuClose.Enabled = true;
            }
        }

        /// <summary>
        /// Shows the chosen type's mass defect and factor. The handler runs both when a button
        /// becomes checked and when it becomes unchecked, and btnRun_Click reads the radio states,
        /// not these labels.
        /// </summary>
        private void rdbCH2_CheckedChanged(object sender, EventArgs e)
        {
            lblMassDefect.Text = MD_CH2.ToString(); lblKDScale.Text = KD_CH2.ToString();
        }

        private void rdbCH_CheckedChanged(object sender, EventArgs e)
        {
            lblMassDefect.Text = MD_CH.ToString(); lblKDScale.Text = KD_CH.ToString();
        }

        private void rdbCF2_CheckedChanged(object sender, EventArgs e)
        {
            lblMassDefect.Text = MD_CF2.ToString(); lblKDScale.Text = KD_CF2.ToString();
        }

        private void rdbCF_CheckedChanged(object sender, EventArgs e)
        {
            lblMassDefect.Text = MD_CF.ToString(); lblKDScale.Text = KD_CF.ToString();
        }

        /// <summary>
        /// Lines are joined with \n so the fixed-size labels show one isotope combination per line.
        /// </summary>
        private void rdbCCl2_CheckedChanged(object sender, EventArgs e)
        {
            lblMassDefect.Text = "35,35: " + MD_CCl35Cl35.ToString() + "\n35,37: " + MD_CCl35Cl37.ToString() + "\n37,37: " + MD_CCl37Cl37.ToString(); lblKDScale.Text = "35,35: " + KD_CCl35Cl35.ToString() + "\n35,37: " + KD_CCl35Cl37.ToString() + "\n37,37: " + KD_CCl37Cl37.ToString();
        }

        private void rdbCCl_CheckedChanged(object sender, EventArgs e)
        {
            lblMassDefect.Text = "35: " + MD_CCl35.ToString() + "\n37: " + MD_CCl37.ToString(); lblKDScale.Text = "35: " + KD_CCl35.ToString() + "\n37: " + KD_CCl37.ToString();
        }

        private void rdbCBr2_CheckedChanged(object sender, EventArgs e)
        {
            lblMassDefect.Text = "79,79: " + MD_CBr79Br79.ToString() + "\n79,81: " + MD_CBr79Br81.ToString() + "\n81,81: " + MD_CBr81Br81.ToString(); lblKDScale.Text = "79,79: " + KD_CBr79Br79.ToString() + "\n79,81: " + KD_CBr79Br81.ToString() + "\n81,81: " + KD_CBr81Br81.ToString();
        }

        private void rdbCBr_CheckedChanged(object sender, EventArgs e)
        {
            lblMassDefect.Text = "79: " + MD_CBr79.ToString() + "\n81: " + MD_CBr81.ToString(); lblKDScale.Text = "79: " + KD_CBr79.ToString() + "\n81: " + KD_CBr81.ToString();
        }

        /// <summary>
        /// Nine lines per label, in the same order in which btnRun_Click loads the factors.
        /// </summary>
        private void rdbSiMe2_CheckedChanged(object sender, EventArgs e)
        {
            //Mass Defect
            lblMassDefect.Text = "28: " + MD_Si28Me2.ToString() + "\n" +
                                 "29: " + MD_Si29Me2.ToString() + "\n" +
                                 "30: " + MD_Si30Me2.ToString() + "\n" +
                                 "28&O: " + MD_Si28OMe2.ToString() + "\n" +
                                 "29&O: " + MD_Si29OMe2.ToString() + "\n" +
                                 "30&O: " + MD_Si30OMe2.ToString() + "\n" +
                                 "28&O2: " + MD_Si28O2Me2.ToString() + "\n" +
                                 "29&O2: " + MD_Si29O2Me2.ToString() + "\n" +
                                 "30&O2: " + MD_Si30O2Me2.ToString();
            //Kendrick mass scale
            lblKDScale.Text = "28: " + KD_Si28Me2.ToString() + "\n" +
                              "29: " + KD_Si29Me2.ToString() + "\n" +
                              "30: " + KD_Si30Me2.ToString() + "\n" +
                              "28&O: " + KD_Si28OMe2.ToString() + "\n" +
                              "29&O: " + KD_Si29OMe2.ToString() + "\n" +
                              "30&O: " + KD_Si30OMe2.ToString() + "\n" +
                              "28&O2: " + KD_Si28O2Me2.ToString() + "\n" +
                              "29&O2: " + KD_Si29O2Me2.ToString() + "\n" +
                              "30&O2: " + KD_Si30O2Me2.ToString();
        }

        private void rdbSiPh2_CheckedChanged(object sender, EventArgs e)
        {
            //Mass Defect
            lblMassDefect.Text = "28: " + MD_Si28Ph2.ToString() + "\n" +
                                 "29: " + MD_Si29Ph2.ToString() + "\n" +
                                 "30: " + MD_Si30Ph2.ToString() + "\n" +
                                 "28&O: " + MD_Si28OPh2.ToString() + "\n" +
                                 "29&O: " + MD_Si29OPh2.ToString() + "\n" +
                                 "30&O: " + MD_Si30OPh2.ToString() + "\n" +
                                 "28&O2: " + MD_Si28O2Ph2.ToString() + "\n" +
                                 "29&O2: " + MD_Si29O2Ph2.ToString() + "\n" +
                                 "30&O2: " + MD_Si30O2Ph2.ToString();
            //Kendrick mass scale
            lblKDScale.Text = "28: " + KD_Si28Ph2.ToString() + "\n" +
                              "29: " + KD_Si29Ph2.ToString() + "\n" +
                              "30: " + KD_Si30Ph2.ToString() + "\n" +
                              "28&O: " + KD_Si28OPh2.ToString() + "\n" +
                              "29&O: " + KD_Si29OPh2.ToString() + "\n" +
                              "30&O: " + KD_Si30OPh2.ToString() + "\n" +
                              "28&O2: " + KD_Si28O2Ph2.ToString() + "\n" +
                              "29&O2: " + KD_Si29O2Ph2.ToString() + "\n" +
                              "30&O2: " + KD_Si30O2Ph2.ToString();

        }

        private void rdbSiMePh_CheckedChanged(object sender, EventArgs e)
        {
            //Mass Defect
            lblMassDefect.Text = "28: " + MD_Si28MePh.ToString() + "\n" +
                                 "29: " + MD_Si29MePh.ToString() + "\n" +
                                 "30: " + MD_Si30MePh.ToString() + "\n" +
                                 "28&O: " + MD_Si28OMePh.ToString() + "\n" +
                                 "29&O: " + MD_Si29OMePh.ToString() + "\n" +
                                 "30&O: " + MD_Si30OMePh.ToString() + "\n" +
                                 "28&O2: " + MD_Si28O2MePh.ToString() + "\n" +
                                 "29&O2: " + MD_Si29O2MePh.ToString() + "\n" +
                                 "30&O2: " + MD_Si30O2MePh.ToString();
            //Kendrick mass scale
            lblKDScale.Text = "28: " + KD_Si28MePh.ToString() + "\n" +
                              "29: " + KD_Si29MePh.ToString() + "\n" +
                              "30: " + KD_Si30MePh.ToString() + "\n" +
                              "28&O: " + KD_Si28OMePh.ToString() + "\n" +
                              "29&O: " + KD_Si29OMePh.ToString() + "\n" +
                              "30&O: " + KD_Si30OMePh.ToString() + "\n" +
                              "28&O2: " + KD_Si28O2MePh.ToString() + "\n" +
                              "29&O2: " + KD_Si29O2MePh.ToString() + "\n" +
                              "30&O2: " + KD_Si30O2MePh.ToString();

        }
    }
}
