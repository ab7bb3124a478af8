/*
 * Loads one GPS log into a list of AsGpsRmcLeaf points, cuts it into runs at long stops, and turns
 * each run into lap tables and track-point text for a report. The constructor reads the points,
 * from a .dp3x file through Dp3xManager or from another binary format through Dp3BinParser.
 * splitDp3ByStopAndGo finds each run and calls AryToMivalia on it. AryToMivalia detects the
 * course, loads its crossing lines from poi.dat, shifts the points in place by a position offset,
 * adds G values, finds line crossings and lets the nested LaptimeMgr build and rank laps. Each run
 * with a best lap becomes a ResultHolder. The static writeResultToFile and
 * writeResultToFileForShare then merge the holders of several analyzers into .js, .pdf and
 * index.html files, history files, or an uploaded zip.
 */
using System;

using java.io;
using java.util;
using StringBuilder = java.lang.StringBuilder;

namespace jp.mivalia.qualator.gpsutils
{
/// <summary>
/// One instance serves one log file. Some state is kept across all runs of that file, such as the
/// running average in mAveLonX128/mAveNum and the mIsAppendGxGy guard, so each instance is built
/// for a single pass of splitDp3ByStopAndGo.
/// </summary>
public class LaplaceAnalyzer : Object
{

    //- parameters -//
    internal ArrayList m_RmcArray;
    /// <summary>
    /// The crossing lines read from the course's dvp entry, in file order. Entry 0 is treated as
    /// the start/finish line by roughSplit, and solvPathPtn waits for a crossing with id 0.
    /// </summary>
    internal ArrayList m_PecArray;

    /// <summary>
    /// Track-point text for the current run: the best lap and, when enabled, the best-best lap. It
    /// is rebuilt by each AryToMivalia call and then copied into that run's ResultHolder.
    /// </summary>
    internal StringBuilder mTmpRmcWriter;
    /// <summary>
    /// Lap-table text for the current run, in the form ["name",[rows]]. The best-best row may be
    /// appended to it.
    /// </summary>
    internal StringBuilder mTmpLapWriter;
    /// <summary>
    /// Replaced on every run. After splitDp3ByStopAndGo finishes, it holds the last run's helper,
    /// which writeResultToFile adds as a comparison for the other analyzers.
    /// </summary>
    internal ResultHelper resultHelper = null;
    /// <summary>
    /// One ResultHolder per run that produced a best lap, in run order. The writers read the holder
    /// at index 0 from every analyzer except the first.
    /// </summary>
    internal ArrayList mResultHolderAry = new ArrayList();
    internal String mFileNameNoExt = "";
    /// <summary>
    /// Set by splitDp3ByStopAndGo when the log both starts and ends above 10 km/h. It widens the
    /// lap range used by solveAverageCenterPoint and suppresses best-best output.
    /// </summary>
    internal bool mIsLapedData = false;
    internal bool mIsBestBestDisable = false;
    internal bool mIsHisoryEnable = false;
    /// <summary>
    /// When set, points older than the time stored in the per-device timestamp file are skipped.
    /// The file is then overwritten with the time of this log's last point.
    /// </summary>
    internal bool mIsProgressiveEnable = false;
    /// <summary>
    /// Skips the whole offset step in AryToMivalia: solveAverageCenterPoint, appendOffsetByPoi and
    /// updateRmcByOffsetInfo.
    /// </summary>
    internal bool mIsOffsetDisable = false;
    /// <summary>
    /// Makes both lap-table formatters emit only the rank-1 lap.
    /// </summary>
    internal bool mIsBestlapOnly = false;
    /// <summary>
    /// Read from the log header. It names the timestamp file of the progressive mode, is written
    /// into ToDp3Binary headers, and is returned by the Dp3x reader for .dp3x logs.
    /// </summary>
    internal String mMacAddress = "";
    internal String mArgFilePath = "";
    internal String mTimeStampFolderPath = "";
    internal bool mIsColor = true;
    /// <summary>
    /// Set when the file name contains ".dpr". The run name shown by ResultHelper then comes from
    /// the parent folder name.
    /// </summary>
    internal bool mIsDpr = false;

    /// <summary>
    /// Zero-based count of runs closed by a stop in splitDp3ByStopAndGo. It is incremented even
    /// when AryToMivalia throws, and forms the 1-based "-N" part of the output prefix.
    /// </summary>
    private int mForloopCurrentPos = 0;
    private PecSelector mPecSelector = null;
    private String mPoiName = "";
    private String mFilenamePrefix = "";
    /// <summary>
    /// The course centre point in the X128/Y128 unit, degrees × 128 × 3600. All distances in
    /// getWriteString and solveAverageCenterPoint are measured from it.
    /// </summary>
    private double mDvpCenterPointLonX128 = 0;
    private double mDvpCenterPointLatY128 = 0;
    /// <summary>
    /// Lap patterns read from ";poi" lines of the dvp entry. It stays null when the entry has none.
    /// </summary>
    private ArrayList mPecPtnAry = null;
    protected internal ArrayList m_RoughCrossIndexArray = null;
    /// <summary>
    /// Running mean of lap bounding-box centres, built by _AverageCenterPoint with mAveNum as the
    /// sample count. None of the three is reset between runs, so the mean spans every run of this
    /// instance.
    /// </summary>
    private double mAveLonX128 = 0;
    private double mAveLatY128 = 0;
    /// <summary>
    /// The position offset applied to the points, handed to convMeterToLatLon128 as meter offsets.
    /// solveAverageCenterPoint reassigns it and appendOffsetByPoi adds to it.
    /// </summary>
    private double ofsLenM_X = 0;
    private double ofsLenM_Y = 0;
    private int mAveNum = 0;
    /// <summary>
    /// Guards updateRmcToSetGxGy so that G values are computed once for the whole point list, not
    /// once per run.
    /// </summary>
    internal bool mIsAppendGxGy = false;
    /// <summary>
    /// Crossings of every line in the current run, as Pec copies ordered by point pair and then by
    /// line index. It is passed to the LaptimeMgr.
    /// </summary>
    protected internal ArrayList mCrossPecArray = null;
    /// <summary>
    /// Layout name returned by solvPathPtn. When it is not empty it replaces the course name in the
    /// output prefix, the history folder and the report.
    /// </summary>
    internal String mOverridePoiName = "";
    private LaptimeMgr mLaptimeMgr = null;

    /**
     * コース名指定の計測分析の本体。
     */
    public virtual void AryToMivalia(int startpos, int endpos)
    {
        // checkPoi returns how many known courses the range touches. Zero ends the run with
        // nothing recorded.
        mPecSelector = new PecSelector();
        int poicnt = mPecSelector.checkPoi(m_RmcArray, startpos, endpos);
        if (poicnt == 0)
        {
            return;
        }

        // Only the first detected course is analyzed. Its name selects the dvp entry and later the
        // per-course fixed offset.
        mPoiName = mPecSelector.getPoiName(0);

        // The argument has no commas unless the course name contains them, so loadDvpFile normally
        // takes the centre point from a ";cp" line.
        loadDvpFile(mPoiName + ".dvp");

        roughSplit(startpos, endpos);
        // The order matters: the average offset is computed first, then the fixed per-course
        // correction is added, and only then are the points in [startpos, endpos) shifted.
        if (!mIsOffsetDisable)
        {
            solveAverageCenterPoint();
            appendOffsetByPoi();
            updateRmcByOffsetInfo(startpos, endpos);
        }
        // Runs after the shift, so G values are computed from corrected positions. Later runs of
        // the same log skip it because of mIsAppendGxGy.
        updateRmcToSetGxGy();
        // This builds mLaptimeMgr and sets mOverridePoiName. Both are needed by the prefix and
        // output code below.
        calcAllLaptimeInfo(startpos, endpos);

        String md5start = "";
        try
        {
            // Builds a short id for the output name from an MD5 digest of text formatted from the
            // first point of the log and the run's end index.
            java.security.MessageDigest md5
                = java.security.MessageDigest.getInstance("MD5");
            md5.update(java.lang.String.instancehelper_getBytes(java.lang.String.format("%d%d", new object[] { java.lang.Integer.valueOf(((AsGpsRmcLeaf)m_RmcArray.get(0)).m_LatY128), java.lang.Integer.valueOf(endpos), java.lang.Integer.valueOf(((AsGpsRmcLeaf)m_RmcArray.get(0)).m_LonX128) })));
            byte[] md5byte = md5.digest();
            java.lang.StringBuffer md5sb = new java.lang.StringBuffer();
            // Each byte becomes two lowercase hex digits, high nibble first. For example, byte
            // 0x3F appends "3" then "f".
            for (int index = 0, mlen = md5byte.Length; index < mlen; index++)
            {
                md5sb.append(java.lang.Integer.toHexString(((md5byte[index]) & 0xf0) >> 4));
                md5sb.append(java.lang.Integer.toHexString((md5byte[index]) & 0x0f));
            }
            md5start = md5sb.toString();
        }
        catch (java.security.NoSuchAlgorithmException e)
        {
            e.printStackTrace();
        }
        // Keeps the first six hex digits, which is the id part of the prefix.
        md5start = md5start.Substring(0, 6);

        resultHelper = new ResultHelper();
        resultHelper.setIsColor(mIsColor);
        // For .dpr logs the report is named after the folder that holds the file, when one exists.
        // Otherwise it uses the file name without extension.
        if (mIsDpr)
        {
            java.io.File file = new java.io.File(mArgFilePath);
            java.io.File parent = file.getParentFile();
            if (parent != null && parent.isDirectory())
            {
                resultHelper.setName(parent.getName());
            }
            else
            {
                resultHelper.setName(mFileNameNoExt);
            }
        }
        else
        {
            resultHelper.setName(mFileNameNoExt);
        }

        mFilenamePrefix = "";
        // A layout name from solvPathPtn wins over the detected course name, for both the prefix
        // and the report.
        if (mOverridePoiName.Length > 0)
        {
            String tmp = mFilenamePrefix;
            mFilenamePrefix = "" + tmp + mOverridePoiName;
            resultHelper.setPoi(mOverridePoiName);
        }
        else
        {
            String tmp = mFilenamePrefix;
            mFilenamePrefix = "" + tmp + mPoiName;
            resultHelper.setPoi(mPoiName);
        }
        {
            String tmp = mFilenamePrefix;
            // The prefix ends up as course name, then "-" and the 1-based run number, then ".mivalia."
            // and the six hex digits, e.g. "tc1000-2.mivalia.3fa91c".
            mFilenamePrefix = "" + tmp + java.lang.String.format("-%d.mivalia.", new object[] { java.lang.Integer.valueOf(mForloopCurrentPos + 1) }) + md5start;
        }
        if (mLaptimeMgr == null)
        {
            return;
        }
        // The point buffer holds the best lap, then a comma, then the best-best lap. The comma is
        // added only when best-best output is enabled.
        mTmpRmcWriter = new StringBuilder("");
        // The helper is prepared before each writer call, because _writeRmcToFile also sends every
        // point line to it through appendJsCoor.
        resultHelper.prepareRealBest();
        toMemberStrRealBest();

        if (!mIsLapedData && !mIsBestBestDisable)
        {
            mTmpRmcWriter.append(",");
            resultHelper.prepareBestBest();
            toMemberStrBestBest();
        }

        mTmpLapWriter = new StringBuilder("");
        // Lap rows are wrapped as ["file name",[...]] so that the .js writer can join several
        // files with commas.
        mTmpLapWriter.append("[\"" + this.mFileNameNoExt + "\"," + mLaptimeMgr.toStringLaptimeInfo() + "]");
        if (!mIsLapedData && !mIsBestBestDisable)
        {
            // The best-best row has "-" in place of a start time and is listed under the name
            // suffix "(BEST-BEST)".
            mTmpLapWriter.append(",[\"" + this.mFileNameNoExt + "(BEST-BEST)\",[[\"-\"," + mLaptimeMgr.toStringBestBestTimeInfo() + "]]]");
        }

        // mRealBest is null when buildLapMap stored no lap, for example when solvPathPtn found no
        // repeated pattern. In that case the run adds no holder and no history file.
        if (mLaptimeMgr.mRealBest != null && mLaptimeMgr.mRealBest.getLaptime() > 0)
        {

            resultHelper.setLaptimeMgr(this, mLaptimeMgr);

            // The run's time span goes from the first to the last crossing of any line.
            // writeResultToFileForShare uses it to trim and name the uploaded log.
            int indexmax = mLaptimeMgr.mCrossPecArray.size() - 1;
            Double startMillis = ((Pec)mLaptimeMgr.mCrossPecArray.get(0)).mCrossTimeMillis;
            Double stopMillis = ((Pec)mLaptimeMgr.mCrossPecArray.get(indexmax)).mCrossTimeMillis;

            ResultHelper copyResultHelter = new ResultHelper(this, resultHelper, mFileNameNoExt);
            copyResultHelter.setIsColor(mIsColor);

            // The lap text is passed before the point text, matching the constructor's parameter
            // order.
            ResultHolder lat = new ResultHolder(this, mTmpLapWriter.toString(), mTmpRmcWriter.toString(), mPoiName,
                    mOverridePoiName, mFilenamePrefix, mFileNameNoExt, mLaptimeMgr.mRealBest.getLaptime(), startMillis,
                    stopMillis, resultHelper);
            // 20120514-01 ADD 区分動的な計測対応 <START>
            if (mLaptimeMgr.mRealBest != null)
            {
                // Three slots per rank: lap seconds, start ms and end ms. getLaptime() is called
                // first because it sets laptimeFromUnixTimeMillis and laptimeToUnixTimeMillis,
                // which the next two lines read. Slots of missing ranks stay 0 and are skipped by
                // the share writer.
                lat.mBest3FromToTimeMillisAry[0] = (double)mLaptimeMgr.mRealBest.getLaptime();
                lat.mBest3FromToTimeMillisAry[1] = (double)mLaptimeMgr.mRealBest.laptimeFromUnixTimeMillis;
                lat.mBest3FromToTimeMillisAry[2] = (double)mLaptimeMgr.mRealBest.laptimeToUnixTimeMillis;
            }
            if (mLaptimeMgr.mReal2ndBest != null)
            {
                lat.mBest3FromToTimeMillisAry[3] = (double)mLaptimeMgr.mReal2ndBest.getLaptime();
                lat.mBest3FromToTimeMillisAry[4] = (double)mLaptimeMgr.mReal2ndBest.laptimeFromUnixTimeMillis;
                lat.mBest3FromToTimeMillisAry[5] = (double)mLaptimeMgr.mReal2ndBest.laptimeToUnixTimeMillis;
            }
            if (mLaptimeMgr.mReal3rdBest != null)
            {
                lat.mBest3FromToTimeMillisAry[6] = (double)mLaptimeMgr.mReal3rdBest.getLaptime();
                lat.mBest3FromToTimeMillisAry[7] = (double)mLaptimeMgr.mReal3rdBest.laptimeFromUnixTimeMillis;
                lat.mBest3FromToTimeMillisAry[8] = (double)mLaptimeMgr.mReal3rdBest.laptimeToUnixTimeMillis;
            }
            // 20120514-01 ADD 区分動的な計測対応 <END>
            this.mResultHolderAry.add(lat);
            // This must follow the add, because AryToDp3File stores the history path on the last
            // holder in mResultHolderAry.
            AryToDp3File(startpos, endpos);
        }
    }

    /// <summary>
    /// When the current course equals keyword, the fixed offset (offsetX, offsetY) is rotated by
    /// minus the course angle and added to ofsLenM_X/Y. With poidef[5] = 90 the angle is -90°, so
    /// (2, 0) becomes (0, -2). Without a course config the angle is 0 and the offset is added
    /// unrotated. Returning true stops appendOffsetByPoi.
    /// </summary>
    private bool _apndOfsByPoi(String keyword, double offsetX, double offsetY)
    {
        if (String.CompareOrdinal(mPoiName, keyword) == 0)
        {
            CourseDef coursedef = new CourseDef();
            double[] poidef = coursedef.getCourseConfig(keyword);
            double cdeg = 0;
            if (poidef != null)
            {
                cdeg = -1.0 * poidef[5];
            }
            // Converts degrees to radians: cdeg × 2π / 360.
            double crad = cdeg * 2.0 * Math.PI / 360.0;
            double sinTheta = Math.Sin(crad);
            double cosTheta = Math.Cos(crad);

            double tmpX = cosTheta * offsetX - sinTheta * offsetY;
            double tmpY = sinTheta * offsetX + cosTheta * offsetY;
            ofsLenM_X += tmpX;
            ofsLenM_Y += tmpY;
            return true;
        }
        return false;
    }

    /**
     * Dvpファイルを読み込んで、位置補正情報と、判定地点情報（dvpパーサクラスPecに移行済み）をメンバ変数にしまいこみます。
     */
    protected internal virtual void loadDvpFile(String dvppath)
    {

        // With three or more comma fields, the first two are read as longitude and latitude in
        // degrees and scaled by 128 × 3600. For example, 35.0 becomes 16,128,000. If either value
        // cannot be parsed, both are reset to 0.
        String[] strs = java.lang.String.instancehelper_split(dvppath, ",");
        if (strs.Length > 2)
        {
            try
            {
                mDvpCenterPointLonX128 = java.lang.Double.parseDouble(strs[0]) * 128 * 3600;
                mDvpCenterPointLatY128 = java.lang.Double.parseDouble(strs[1]) * 128 * 3600;
            }
            catch (java.lang.NumberFormatException e)
            {
                mDvpCenterPointLonX128 = 0;
                mDvpCenterPointLatY128 = 0;
            }
        }
        // Replaced on every call, so a second run never keeps lines from a previous course. If
        // poi.dat cannot be read, the list stays empty and the crossing steps find nothing.
        m_PecArray = new ArrayList();

        java.io.BufferedReader dvp = null;
        try
        {
            // poi.dat in the working directory is read as a zip archive. Entries are skipped until
            // one has exactly the name dvppath, and the reader below then reads from that entry.
            java.io.FileInputStream fileinputstream = new java.io.FileInputStream(
                    "poi.dat");
            java.util.zip.ZipInputStream zip = new java.util.zip.ZipInputStream(
                    fileinputstream);
            java.util.zip.ZipEntry entry;
            do
            {
                entry = zip.getNextEntry();
                if (entry == null)
                {
                    break;
                }
            } while (String.CompareOrdinal(entry.getName(), dvppath) != 0);

            java.io.InputStreamReader isr = new java.io.InputStreamReader(zip);
            dvp = new java.io.BufferedReader(isr);
            String data = dvp.readLine();
            // Java's matches tests the whole string, so the first field must be exactly ";poi" or
            // ";cp", or a single digit with an optional minus sign, such as "0" or "-1". Lines
            // with fewer than two fields are ignored.
            while (data != null)
            {
                // データから各値を取得//
                strs = java.lang.String.instancehelper_split(data, ",");
                if (strs.Length < 2)
                {
                    data = dvp.readLine();
                    continue;
                }
                // ターゲットPOIの取得
                if (java.lang.String.instancehelper_matches(strs[0], "^;poi"))
                {
                    if (mPecPtnAry == null)
                    {
                        mPecPtnAry = new ArrayList();
                    }
                    // PecPtn keeps the name and the rest of the line as a pattern, which
                    // solvPathPtn compares with the detected crossing sequence.
                    mPecPtnAry.add(new PecPtn(this, data));
                }
                // スタート・フィニッシュ地点
                if (java.lang.String.instancehelper_matches(strs[0], "^;cp"))
                {
                    // A ";cp" line overrides any centre point taken from the argument, and a later
                    // ";cp" line overrides an earlier one.
                    mDvpCenterPointLonX128 = java.lang.Double.parseDouble(strs[1]) * 128 * 3600;
                    mDvpCenterPointLatY128 = java.lang.Double.parseDouble(strs[2]) * 128 * 3600;
                }
                if (java.lang.String.instancehelper_matches(strs[0], "^-{0,1}[0-9]"))
                {
                    m_PecArray.add(new Pec(data, true));
                }
                data = dvp.readLine();
            }
            isr.close();
            zip.close();
            fileinputstream.close();
        }
        catch (FileNotFoundException e)
        {
            // Errors are only printed. Fields read before the failure stay set.
            e.printStackTrace();
            if (dvp != null)
                try
                {
                    dvp.close();
                }
                catch (IOException e1)
                {
                }
        }
        catch (IOException e)
        {
            e.printStackTrace();
            if (dvp != null)
            {
                try
                {
                    dvp.close();
                }
                catch (IOException e1)
                {
                }
            }
        }
    }

    /**
     * RMCArray、PecArrayが揃った状態で、概算時間を引く。<br/>
     */
    protected internal virtual void roughSplit()
    {
        if (m_PecArray == null)
        {
            return;
        }
        if (m_PecArray.size() == 0)
        {
            return;
        }
        roughSplit(0, m_PecArray.size());
    }

    /**
     * RMCArray、PecArrayが揃った状態で、概算時間を引く。<br/>
     */
    protected internal virtual void roughSplit(int orgPos, int dstPos)
    {

        if (m_PecArray == null)
        {
            return;
        }
        if (m_PecArray.size() == 0)
        {
            return;
        }
        //- 一度クリアしておく
        m_RoughCrossIndexArray = null;
        m_RoughCrossIndexArray = new ArrayList();
        Pec aStartPec = (Pec)m_PecArray.get(0);
        for (int i = orgPos + 1; i < dstPos; i++)
        {
            AsGpsRmcLeaf prestCS = (AsGpsRmcLeaf)m_RmcArray.get(i - 1);
            AsGpsRmcLeaf stCS = (AsGpsRmcLeaf)m_RmcArray.get(i);
            double res = (double)aStartPec.getCrossTime(prestCS, stCS);
            if (res > 0.0)
            {
                m_RoughCrossIndexArray.add(new CrossTimeIndex(this, res, i));
            }
        }
    }

    /**
     * 区間の平均補正位置を求める。
     */
    public virtual void solveAverageCenterPoint()
    {
        // Normal runs need at least five rough crossings. Data recorded while already lapping is
        // always processed.
        if (m_RoughCrossIndexArray.size() < 5 && !mIsLapedData)
        {
            return;
        }
        // Each j covers the points between crossings j-1 and j. With six crossings the normal
        // range is j = 2..4, which leaves out the first and last intervals. Laped data uses j =
        // 1..5, so every interval is included.
        int beginIndex = 2;
        int endIndex = 1;
        if (mIsLapedData)
        {
            beginIndex = 1;
            endIndex = 0;
        }
        for (int j = beginIndex; j < m_RoughCrossIndexArray.size() - endIndex; j++)
        {
            // Min/max sentinels for the bounding box of one interval's points. The first point
            // replaces them.
            long orgX = -9999999999999999L;
            long lowX = 99999999999999999L;
            long orgY = -9999999999999999L;
            long lowY = 99999999999999999L;
            int beginIndexOrg = ((CrossTimeIndex)m_RoughCrossIndexArray.get(j - 1)).mCrossIndex;
            int endIndexOrg = ((CrossTimeIndex)m_RoughCrossIndexArray.get(j)).mCrossIndex;
            for (int i = beginIndexOrg; i < endIndexOrg; i++)
            {
                AsGpsRmcLeaf aRmc = (AsGpsRmcLeaf)m_RmcArray.get(i);
                if (orgX < aRmc.m_LonX128)
                {
                    orgX = aRmc.m_LonX128;
                }
                if (lowX > aRmc.m_LonX128)
                {
                    lowX = aRmc.m_LonX128;
                }
                if (orgY < aRmc.m_LatY128)
                {
                    orgY = aRmc.m_LatY128;
                }
                if (lowY > aRmc.m_LatY128)
                {
                    lowY = aRmc.m_LatY128;
                }
            }
            // An interval with at most one point gives no usable box and is skipped.
            if (beginIndexOrg >= endIndexOrg - 1)
            {
                continue;
            }
            // Only boxes whose centre lies within 10 units of the dvp centre point feed the
            // running mean. This keeps intervals far from the course out of the average.
            double tmpLen = (double)FLSingleton.getLineLength128(mDvpCenterPointLonX128,
                    mDvpCenterPointLatY128, (orgX + lowX) / 2, (orgY + lowY) / 2);
            if (tmpLen < 10.0)
            {
                _AverageCenterPoint((orgX + lowX) / 2, (orgY + lowY) / 2);
            }
        }

        //データ補正用
        ofsLenM_X = FLSingleton.getLineLength128(mDvpCenterPointLonX128,
                mDvpCenterPointLatY128, mAveLonX128, mDvpCenterPointLatY128);
        ofsLenM_Y = FLSingleton.getLineLength128(mDvpCenterPointLonX128,
                mDvpCenterPointLatY128, mDvpCenterPointLonX128, mAveLatY128);
        // A mean still at 0 means that no interval qualified in any run. The offset on that axis
        // is then dropped.
        if (mAveLonX128 == 0)
        {
            System.Console.WriteLine("X方向の補正が無効になりました。" + ofsLenM_X);
            ofsLenM_X = 0;
        }
        if (mAveLatY128 == 0)
        {
            System.Console.WriteLine("Y方向の補正が無効になりました。" + ofsLenM_Y);
            ofsLenM_Y = 0;
        }
        if (mDvpCenterPointLonX128 < mAveLonX128)
        {
            ofsLenM_X = ofsLenM_X * -1;
        }
        if (mDvpCenterPointLatY128 < mAveLatY128)
        {
            ofsLenM_Y = ofsLenM_Y * -1;
        }

    }

    /**
	 * 特定のpoiの時には位置補正に追加で修正分を加算します。
	 */
    private void appendOffsetByPoi()
    {
        // Tried in order. Only the first matching name adds its fixed correction, and the course
        // names are all different, so at most one applies.
        if (_apndOfsByPoi("alt", 2.0, 0)) { return; }
        if (_apndOfsByPoi("tc1000", 0, 3.1)) { return; }
        if (_apndOfsByPoi("bihokuhl", 0, 3)) { return; }
        if (_apndOfsByPoi("biwako", 1, 0)) { return; }
        if (_apndOfsByPoi("cakigase", -1, 2)) { return; }
        if (_apndOfsByPoi("central", -4, -2)) { return; }
        if (_apndOfsByPoi("haruna", 0, -1)) { return; }
        if (_apndOfsByPoi("hiland", 0, -3)) { return; }
        if (_apndOfsByPoi("ina", 0, -3)) { return; }
        if (_apndOfsByPoi("inagawa", -2, 0)) { return; }
        if (_apndOfsByPoi("kinspo", 0, -2)) { return; }
        if (_apndOfsByPoi("kota", 0, -2)) { return; }
        if (_apndOfsByPoi("ks", 0, -2)) { return; }
        if (_apndOfsByPoi("mihama", 5, -1)) { return; }
        if (_apndOfsByPoi("mlmikawa", 0, 4)) { return; }
        if (_apndOfsByPoi("mobaratce", 0, -4)) { return; }
        if (_apndOfsByPoi("neospeedpark", -3, -3)) { return; }
        if (_apndOfsByPoi("newtokyo", 0, 2)) { return; }
        if (_apndOfsByPoi("nikko", -2, 0)) { return; }
        if (_apndOfsByPoi("okayama", 0, 2)) { return; }
        if (_apndOfsByPoi("owara", 1, 2)) { return; }
        if (_apndOfsByPoi("quickhamana", -3, 4)) { return; }
        if (_apndOfsByPoi("shiraitosl", 1, 2)) { return; }
        if (_apndOfsByPoi("sly", -2, 0)) { return; }
        if (_apndOfsByPoi("suzukatwin_full", 2, 0)) { return; }
        if (_apndOfsByPoi("tc2000", -4, -1)) { return; }
        if (_apndOfsByPoi("tstakata", -4, 1)) { return; }
        if (_apndOfsByPoi("sodegaura", -3, 3)) { return; }
        if (_apndOfsByPoi("suzukatwin_g", -3, 2.5)) { return; }
        if (_apndOfsByPoi("nakaiint", 0.1, -5.0)) { return; }
    }

    /**
     * 全区間に位置補正量を反映します。
     */
    protected internal virtual void updateRmcByOffsetInfo()
    {
        // Shifts every point of the log.
        updateRmcByOffsetInfo(0, m_RmcArray.size());
    }

    /**
     * 指定区間に位置補正量を反映します。
     */
    protected internal virtual void updateRmcByOffsetInfo(int orgPos, int dstPos)
    {
        // One LatLon128 is reused. It is loaded with each point's position, moved by
        // convMeterToLatLon128, and the result is stored back truncated to int.
        LatLon128 latlon128 = new LatLon128();

        FLSingleton fl = FLSingleton.getInstance();
        for (int i = orgPos; i < dstPos; i++)
        {
            AsGpsRmcLeaf rmc = (AsGpsRmcLeaf)m_RmcArray.get(i);
            latlon128.mLonX128 = rmc.m_LonX128;
            latlon128.mLatY128 = rmc.m_LatY128;
            fl.convMeterToLatLon128(ofsLenM_X, ofsLenM_Y, latlon128);
            rmc.m_LonX128 = (int)latlon128.mLonX128;
            rmc.m_LatY128 = (int)latlon128.mLatY128;
        }
        // For .dp3x input, the same offset is also written into the source file between the times
        // of points orgPos and dstPos.
        if (java.lang.String.instancehelper_matches(mArgFilePath, ".*\\.dp3x$") || java.lang.String.instancehelper_matches(mArgFilePath, ".*\\.DP3X$"))
        {
            AsGpsRmcLeaf rmcFrom = (AsGpsRmcLeaf)m_RmcArray.get(orgPos);
            AsGpsRmcLeaf rmcTo = (AsGpsRmcLeaf)m_RmcArray.get(dstPos);
            jp.mivalia.dp3x.Dp3xManager.offsetDp3xFile(mArgFilePath, rmcFrom.mMillis, rmcTo.mMillis, ofsLenM_X, ofsLenM_Y);
        }
    }

    /**
	 * GPSデータの一つ前からの差分でGxGyを求めて、足す。
	 */
    protected internal virtual void updateRmcToSetGxGy()
    {
        // The flag is set before the call, so later runs of this instance skip it. The appender
        // receives the whole point list, not only the current run.
        if (mIsAppendGxGy)
        {
            return;
        }
        mIsAppendGxGy = true;
        GXYtoRmcArrayAppender gxgya = new GXYtoRmcArrayAppender();
        gxgya.setCarStatusArray(m_RmcArray);
    }

    /**
	 * 通過ポイントにループラップタイムを付与する
	 */
    public virtual void calcAllLaptimeInfo()
    {
        if (m_RmcArray == null)
        {
            return;
        }
        if (m_PecArray == null)
        {
            return;
        }
        // Covers every point of the log.
        calcAllLaptimeInfo(0, m_RmcArray.size());
    }

    /**
	 * 通過ポイントにループラップタイムを付与する
	 */
    public virtual void calcAllLaptimeInfo(int orgPos, int dstPos)
    {
        if (m_RmcArray == null)
        {
            return;
        }
        if (m_PecArray == null)
        {
            return;
        }
        //- 一度クリアしておく
        mCrossPecArray = null;
        mCrossPecArray = new ArrayList();
        for (int i = orgPos + 1; i < dstPos; i++)
        {
            AsGpsRmcLeaf prestCS = (AsGpsRmcLeaf)m_RmcArray.get(i - 1);
            AsGpsRmcLeaf stCS = (AsGpsRmcLeaf)m_RmcArray.get(i);

            // For one point pair the lines are tested in list order. Two lines crossed in the same
            // step are therefore recorded in line order, not time order.
            for (int j = 0; j < m_PecArray.size(); j++)
            {
                Pec aStartPec = (Pec)m_PecArray.get(j);
                double crossmillis
                    = (double)aStartPec.getCrossTime(prestCS, stCS);
                if (crossmillis > 0)
                {
                    // A fresh copy is stored for each crossing, and later code reads crossing time
                    // and position from these copies. The template in m_PecArray is reused for the
                    // next pair.
                    Pec tmpPec = new Pec();
                    Pec.copy(aStartPec, tmpPec);
                    mCrossPecArray.add(tmpPec);
                }
            }
        }
        // solvPathPtn must run before buildLapMap, because it sets the pattern (mPecIdPtn) that
        // buildLapMap matches crossings against.
        mLaptimeMgr = new LaptimeMgr(this, mCrossPecArray);
        mOverridePoiName = mLaptimeMgr.solvPathPtn();
        mLaptimeMgr.buildLapMap();
    }

    /**
     * ベストラップの走行データを書き込み結果に追記します。<br/>
     */
    public virtual void toMemberStrRealBest()
    {
        // Each guard leaves the buffer untouched, so a run without a complete real best adds no
        // "(best)" entry.
        LapTime anBest = mLaptimeMgr.getRealBest();
        if (anBest == null) { return; }
        if (anBest.mDiffArray == null) { return; }
        if (anBest.mDiffArray.size() == 0) { return; }
        if (((DiffTime)anBest.mDiffArray.get(0)).mFrom == null) { return; }
        if (((DiffTime)anBest.mDiffArray.get(anBest.mDiffArray.size() - 1)).mTo == null) { return; }
        Double startMillis = ((DiffTime)anBest.mDiffArray.get(0)).mFrom.mCrossTimeMillis;
        Double endMillis = ((DiffTime)anBest.mDiffArray.get(anBest.mDiffArray.size() - 1)).mTo.mCrossTimeMillis;
        int endidx = anBest.mDiffArray.size() - 1;
        mTmpRmcWriter.append("[\"" + this.mFileNameNoExt + "(best)\",[");
        // The whole lap is written as one stretch from its first crossing to its last. With an
        // offset of 0, point times start at 0.
        _writeRmcToFile(anBest, startMillis, endMillis, 0, endidx, 0.0f);
        mTmpRmcWriter.append("]]");
    }

    /**
	 * BestBestを、各バッファに記述<br/>
	 */
    public virtual void toMemberStrBestBest()
    {
        // mBestBest is always created by updateRank, so only its legs are checked here.
        LapTime anBest = mLaptimeMgr.getBestBest();
        if (anBest.mDiffArray == null) { return; }
        if (anBest.mDiffArray.size() == 0) { return; }
        if (((DiffTime)anBest.mDiffArray.get(0)).mFrom == null) { return; }
        if (((DiffTime)anBest.mDiffArray.get(anBest.mDiffArray.size() - 1)).mTo == null) { return; }
        mTmpRmcWriter.append("[\"" + this.mFileNameNoExt + "(best-best)\",[");
        double sumsec = 0.0f;
        // Each column's fastest leg may come from a different lap. sumsec adds up the leg
        // durations in ms, so the times continue across legs: a first leg from 10,000 to 40,000 ms
        // makes the second leg start at 30.000 s.
        for (int i = 0; i < anBest.mDiffArray.size(); i++)
        {
            Double startMillis = ((DiffTime)anBest.mDiffArray.get(i)).mFrom.mCrossTimeMillis;
            Double endMillis = ((DiffTime)anBest.mDiffArray.get(i)).mTo.mCrossTimeMillis;
            _writeRmcToFile(anBest, startMillis, endMillis, i, i, sumsec);
            if (i < anBest.mDiffArray.size() - 1)
            {
                mTmpRmcWriter.append(",\r\n");
            }
            sumsec = sumsec + ((endMillis - startMillis));
        }
        mTmpRmcWriter.append("]]");

    }

    /**
     * 解析結果を履歴用のdp3ファイルに出力します。
     */
    private void AryToDp3File(int a, int b)
    {
        // History files are written only when history is enabled.
        if (mIsHisoryEnable == false) { return; }

        String poiname = this.mPoiName;
        if (mOverridePoiName.Length > 0)
        {
            poiname = mOverridePoiName;
        }
        File currentFile = new File(mArgFilePath);
        // The folder is named after the layout or course and sits next to the input file, joined
        // with a backslash.
        File topDir = new File(currentFile.getParent() + "\\" + poiname);
        topDir.mkdirs();

        File historyFile = null;
        // Takes the first free prev_N.mivalia for N = 0..99. writeResultToFile copies this file
        // and then deletes it, so index 0 is normally free.
        for (int i = 0; i < 100; i++)
        {
            historyFile = new File(topDir.getAbsolutePath() + "\\prev_" + i
                    + ".mivalia");
            if (historyFile.exists() == false)
            {
                ((ResultHolder)mResultHolderAry.get(mResultHolderAry.size() - 1)).mOutputFileName = historyFile.getAbsolutePath();
                break;
            }
        }
        try
        {
            FileOutputStream fos = new FileOutputStream(historyFile, false);
            DataOutputStream dos = new DataOutputStream(fos);
            // Writes only the points of this run, [a, b), with its own header.
            this.ToDp3Binary(dos, a, b);
            dos.close();
        }
        catch (IOException e)
        {
            e.printStackTrace();
        }
    }

    /**
     * 解析結果のjs、pdf、index.htmlを書き込む。
     */
    public static void writeResultToFile(ArrayList anaArray)
    {
        OutputStreamWriter fw = null;
        try
        {
            // The analyzer at index 0 is the main one. One set of output files is written for each
            // of its run holders, and the other analyzers contribute only their first holder.
            LaplaceAnalyzer firstAna = (LaplaceAnalyzer)anaArray.get(0);
            LaplaceAnalyzer anaRes = (LaplaceAnalyzer)anaArray.get(0);

            for (int index = 0; index < anaRes.mResultHolderAry.size(); index++)
            {
                StringBuilder bufForRmc = new StringBuilder();
                StringBuilder bufForLap = new StringBuilder();
                ResultHolder aRes = (ResultHolder)anaRes.mResultHolderAry.get(index);
                ResultHelper lastResultHelper = aRes.resultHelpter;
                String prefix = aRes.mFileNamePrefix;
                String poi = aRes.mPoi;
                String fwpoi = aRes.mOPoi;

                fw = new OutputStreamWriter(new FileOutputStream(
                        prefix + ".js"), "UTF8");

                // The .js file defines rundata() and laptimes(), each returning an array. The main
                // holder's entry comes first, followed by comparisons appended with commas.
                bufForRmc.append("//20110707-01\r\nfunction rundata() { return [");

                bufForRmc.append(aRes.mRmcWriter);

                bufForLap.append("function laptimes() { return [\r\n");
                bufForLap.append(aRes.mLapWriter);

                for (int subi = 1; subi < anaArray.size(); subi++)
                {
                    LaplaceAnalyzer ana = (LaplaceAnalyzer)anaArray.get(subi);
                    // Each other analyzer's helper is added as a comparison for the PDF before the
                    // course check, so the PDF comparison does not depend on a course match.
                    lastResultHelper.appendCompareResultHelper(ana.resultHelper);
                    if (ana.mResultHolderAry == null) { continue; }
                    if (ana.mResultHolderAry.size() < 1) { continue; }
                    // Point and lap text of another analyzer is merged only when both course and
                    // layout names match exactly.
                    if (((ResultHolder)ana.mResultHolderAry.get(0)).isSamePoi(aRes))
                    {
                        bufForRmc.append(",");
                        bufForRmc.append(((ResultHolder)ana.mResultHolderAry.get(0)).mRmcWriter);

                        bufForLap.append(",");
                        bufForLap.append(((ResultHolder)ana.mResultHolderAry.get(0)).mLapWriter);
                    }
                }
                if (anaRes.mIsHisoryEnable)
                {
                    String poiname = anaRes.mPoiName;
                    if (anaRes.mOverridePoiName.Length > 0)
                    {
                        poiname = anaRes.mOverridePoiName;
                    }
                    File currentFile = new File(anaRes.mArgFilePath);
                    File topDir = new File(currentFile.getParent() + "\\" + poiname);
                    topDir.mkdirs();

                    //比較前回データが存在してたら、追記
                    File historyFile = new File(topDir.getAbsolutePath() + "\\前回.mivalia");
                    if (historyFile.exists())
                    {
                        // The saved previous run is read as a fresh analyzer with history off, so
                        // that this does not recurse into the history folder. Its points were
                        // saved after correction, so the offset stays off. It is split with 20
                        // km/h and 20 s thresholds.
                        LaplaceAnalyzer historyAna = new LaplaceAnalyzer(historyFile.getAbsolutePath());
                        historyAna.setIsHisoryEnable(false);
                        historyAna.setIsBestBestDisable(true);// 過去データから取れるベストベストは省略
                        historyAna.setIsBestlapOnly(true);
                        historyAna.setIsOffsetDisable(true);
                        historyAna.splitDp3ByStopAndGo(20, 20);
                        lastResultHelper.appendCompareResultHelper(historyAna.resultHelper);
                        ResultHolder tmpArg = (ResultHolder)historyAna.mResultHolderAry.get(0);
                        bufForRmc.append(",");
                        bufForRmc.append(tmpArg.mRmcWriter);

                        bufForLap.append(",");
                        bufForLap.append(tmpArg.mLapWriter);
                    }
                    // 最新を前回データに採用
                    copyTransfer(aRes.mOutputFileName, historyFile.getAbsolutePath());

                    //最新の方がベストラップにおいて勝っていたら置き換え
                    File historyBestFile = new File(topDir.getAbsolutePath() + "\\ベスト.mivalia");
                    if (historyBestFile.exists())
                    {
                        LaplaceAnalyzer historyAna = new LaplaceAnalyzer(
                                historyBestFile.getAbsolutePath());
                        historyAna.setIsHisoryEnable(false);
                        historyAna.setIsBestlapOnly(true);
                        historyAna.setIsBestBestDisable(true);
                        historyAna.splitDp3ByStopAndGo(20, 20);
                        lastResultHelper.appendCompareResultHelper(historyAna.resultHelper);

                        ResultHolder tmpArg = (ResultHolder)historyAna.mResultHolderAry.get(0);
                        bufForRmc.append(",");
                        bufForRmc.append(tmpArg.mRmcWriter);
                        bufForLap.append(",");
                        bufForLap.append(tmpArg.mLapWriter);

                        // mBestLap is in seconds, and the new run replaces the stored best only
                        // when it is faster. If no best file exists yet, the new run becomes the
                        // best.
                        if (aRes.mBestLap < tmpArg.mBestLap)
                        {
                            copyTransfer(aRes.mOutputFileName, historyBestFile.getAbsolutePath());
                        }
                    }
                    else
                    {
                        copyTransfer(aRes.mOutputFileName, historyBestFile.getAbsolutePath());
                    }
                    // The temporary prev_N file has served its purpose once it has been copied.
                    new File(aRes.mOutputFileName).delete();
                }

                bufForRmc.append("];}\r\n");
                bufForLap.append("]}");
                fw.write(bufForRmc.toString());
                fw.write(bufForLap.toString());
                fw.close();

                // lastResultHelper now includes every comparison added above, so the PDF shows the
                // run together with them.
                java.io.FileOutputStream fwpdf = new java.io.FileOutputStream(prefix + ".pdf");
                lastResultHelper.doPdf(fwpdf);
                fwpdf.close();

                fw = null;
                firstAna = (LaplaceAnalyzer)anaArray.get(0);// 0番目のpoi名を代表として採用
                // The page name is the prefix followed directly by "index.html", without a
                // separator. Any IOException in this method ends the loop silently.
                fw = new FileWriter(prefix + "index.html");
                if (fwpoi.Length > 0)
                {
                    firstAna.toFileHtml(fw, fwpoi, prefix + ".js");
                }
                else
                {
                    firstAna.toFileHtml(fw, poi, prefix + ".js");
                }
                fw.close();
            }

        }
        catch (IOException e)
        {

        }
        finally
        {
            if (fw != null)
            {
                try
                {
                    fw.close();
                }
                catch (IOException e)
                {

                }
            }
        }
    }

    /**
     * 共有用に、区間ごとのdp3x、js、index.htmlをzipにまとめてアップロードする
     * @param anaArray
     */
    public static void writeResultToFileForShare(ArrayList anaArray)
    {
        OutputStreamWriter fw = null;
        try
        {
            LaplaceAnalyzer firstAna = (LaplaceAnalyzer)anaArray.get(0);
            LaplaceAnalyzer anaRes = (LaplaceAnalyzer)anaArray.get(0);
            for (int index = 0; index < anaRes.mResultHolderAry.size(); index++)
            {
                StringBuilder bufForRmc = new StringBuilder();
                StringBuilder bufForLap = new StringBuilder();
                ArrayList fileNameAry = new ArrayList();
                ResultHolder aRes = (ResultHolder)anaRes.mResultHolderAry.get(index);
                // The base name is built from the start time in UTC: year, week of year, start in
                // whole seconds and duration in whole seconds. Start and stop 95,500 ms apart give
                // a duration field of 95.
                java.util.Calendar cal = java.util.Calendar.getInstance(java.util.TimeZone.getTimeZone("UTC"));
                cal.setTimeInMillis((long)aRes.mStartMillis);
                String fileNameBase = java.lang.String.format("%d.%d.%d.%d", new object[] {
                        java.lang.Integer.valueOf(cal.get(java.util.Calendar.YEAR)),
                        java.lang.Integer.valueOf(cal.get(java.util.Calendar.WEEK_OF_YEAR)),
                        java.lang.Long.valueOf((long)(aRes.mStartMillis / 1000.0)),
                        java.lang.Long.valueOf((long)((aRes.mStopMillis - aRes.mStartMillis) / 1000.0)) });
                // The source log is trimmed to the run's time span. The upload name returned for
                // it by Dp3xManager then replaces the temporary name.
                jp.mivalia.dp3x.Dp3xManager.trimByTime(anaRes.mArgFilePath, fileNameBase + ".dp3x",
                        (long)aRes.mStartMillis, (long)aRes.mStopMillis, true, true);
                String outputFileNameBase = jp.mivalia.dp3x.Dp3xManager.getUploadFileNameBase(
                        fileNameBase + ".dp3x");
                new File(fileNameBase + ".dp3x").renameTo(
                        new File(outputFileNameBase + ".dp3x"));
                fileNameAry.add(outputFileNameBase + ".dp3x");
                // The upload name is split on dots. Its first four fields are used as user id,
                // entry id, section and device info.
                String[] tmpary = java.lang.String.instancehelper_split(outputFileNameBase, "\\.");
                long user_id = java.lang.Long.parseLong(tmpary[0]);
                int entry_id = java.lang.Integer.parseInt(tmpary[1]);
                int section = java.lang.Integer.parseInt(tmpary[2]);
                String device_info = tmpary[3];
                int ret_cnt = 0;
                int bestmill = 0;
                // Goes through the three rank slots filled in AryToMivalia and skips ranks with a
                // zero time. Each remaining lap is trimmed with 3 s of margin on both sides into
                // <base>.<rank>.dp3x.
                for (int i = 0; i < aRes.mBest3FromToTimeMillisAry.Length; i += 3)
                {
                    double lapsec = aRes.mBest3FromToTimeMillisAry[i];
                    double sdm = aRes.mBest3FromToTimeMillisAry[i + 1];
                    double edm = aRes.mBest3FromToTimeMillisAry[i + 2];
                    if (sdm == 0) { continue; }
                    if (edm == 0) { continue; }
                    if (bestmill == 0)
                    {
                        // bestmill takes the first lap found, in ms: 78.123 s gives 78123.
                        bestmill = (int)(lapsec * 1000);
                    }
                    String tmpNameBase = outputFileNameBase + "." + (int)(i / 3 + 1) + ".dp3x";
                    jp.mivalia.dp3x.Dp3xManager.trimByTime(anaRes.mArgFilePath,
                            tmpNameBase,
                            (long)(sdm - 3 * 1000.0),
                            (long)(edm + 3 * 1000.0),
                            false, true);
                    fileNameAry.add(tmpNameBase);
                    ret_cnt++;
                }

                String poi = aRes.mPoi;
                String fwpoi = aRes.mOPoi;
                fw = new OutputStreamWriter(new FileOutputStream(
                        outputFileNameBase + ".js"), "UTF8");
                fileNameAry.add(outputFileNameBase + ".js");
                bufForRmc.append("//20110707-01\r\nfunction rundata() { return [");

                bufForRmc.append(aRes.mRmcWriter);

                bufForLap.append("function laptimes() { return [\r\n");
                bufForLap.append(aRes.mLapWriter);

                // Same merge as in writeResultToFile, but without PDF comparisons or history.
                for (int subi = 1; subi < anaArray.size(); subi++)
                {
                    LaplaceAnalyzer ana = (LaplaceAnalyzer)anaArray.get(subi);
                    if (ana.mResultHolderAry == null) { continue; }
                    if (ana.mResultHolderAry.size() < 1) { continue; }
                    if (((ResultHolder)ana.mResultHolderAry.get(0)).isSamePoi(aRes))
                    {
                        bufForRmc.append(",");
                        bufForRmc.append(((ResultHolder)ana.mResultHolderAry.get(0)).mRmcWriter);

                        bufForLap.append(",");
                        bufForLap.append(((ResultHolder)ana.mResultHolderAry.get(0)).mLapWriter);
                    }
                }

                bufForRmc.append("];}\r\n");
                bufForLap.append("]}");
                fw.write(bufForRmc.toString());
                fw.write(bufForLap.toString());
                fw.close();

                fw = null;
                firstAna = (LaplaceAnalyzer)anaArray.get(0);// 0番目のpoi名を代表として採用
                fw = new FileWriter(outputFileNameBase + "index.html");
                fileNameAry.add(outputFileNameBase + "index.html");
                if (fwpoi.Length > 0)
                {
                    firstAna.toFileHtml(fw, fwpoi, outputFileNameBase + ".js");
                }
                else
                {
                    firstAna.toFileHtml(fw, poi, outputFileNameBase + ".js");
                }
                fw.close();

                File zipFile = new File(outputFileNameBase + ".zip");
                // An old zip with the same name is removed before a new one is written.
                if (zipFile.exists())
                {
                    zipFile.delete();
                }

                java.util.zip.ZipOutputStream zos = new java.util.zip.ZipOutputStream(new FileOutputStream(zipFile));
                byte[] buf = new byte[256];
                for (int zi = 0; zi < fileNameAry.size(); zi++)
                {
                    // Files that do not exist are skipped. Each zipped file is deleted after its
                    // bytes are copied in 256-byte blocks, leaving only the zip.
                    File tmpFile = new File((String)fileNameAry.get(zi));
                    if (!tmpFile.exists()) { continue; }
                    java.util.zip.ZipEntry targetEntry
                            = new java.util.zip.ZipEntry((String)fileNameAry.get(zi));
                    zos.putNextEntry(targetEntry);
                    FileInputStream fis = new FileInputStream(
                            tmpFile);
                    while (true)
                    {
                        int bytesRead = fis.read(buf, 0, buf.Length);
                        if (bytesRead <= 0)
                        {
                            break;
                        }
                        zos.write(buf, 0, bytesRead);
                    }
                    fis.close();
                    tmpFile.delete();
                }
                zos.close();

                ShareInfoMgr shareinfomgr = ShareInfoMgr.getInstance();
                // The layout name is used when one was found, otherwise the course name.
                if (fwpoi.Length > 0)
                {
                    shareinfomgr.uploadZipedLogFile(outputFileNameBase + ".zip", user_id, entry_id, section, bestmill, ret_cnt, device_info, fwpoi);
                }
                else
                {
                    shareinfomgr.uploadZipedLogFile(outputFileNameBase + ".zip", user_id, entry_id, section, bestmill, ret_cnt, device_info, poi);
                }
            }

        }
        catch (IOException e)
        {

        }
        finally
        {
            if (fw != null)
            {
                try
                {
                    fw.close();
                }
                catch (IOException e)
                {

                }
            }
        }
    }

    /**
     * 計測データをstop and goで区切って、区間ごとに分析する。
     */
    public virtual void splitDp3ByStopAndGo(int thSpd, int thStopTimeSec)
    {
        int groupOrg = -1, gurDstStop = -1, gurDstGo = -1;
        long progressiveUnixtime = 0;
        if (mIsProgressiveEnable)
        {
            // The timestamp file is <folder>\<device address>.txt. The first line whose first
            // comma field parses as a positive number sets the cutoff, and lines that do not parse
            // are ignored.
            String fPath = mTimeStampFolderPath + "\\" + mMacAddress;
            fPath = fPath + ".txt";
            File timefile = new File(fPath);
            if (timefile.exists())
            {
                try
                {
                    FileReader in_file = new FileReader(timefile.getAbsoluteFile());
                    BufferedReader br = new BufferedReader(in_file);
                    String str;
                    while ((str = br.readLine()) != null)
                    {
                        try
                        {
                            long v = java.lang.Long.parseLong(java.lang.String.instancehelper_split(str, ",")[0]);
                            if (v > 0)
                            {
                                progressiveUnixtime = v;
                                break;
                            }
                        }
                        catch (Exception e)
                        {

                        }
                    }
                    br.close();
                    in_file.close();
                }
                catch (IOException e)
                {
                }
            }
            try
            {
                // Overwritten even when nothing was read. It stores "mMillis,m_date m_timex10" of
                // the log's last point, so the next log of this device starts after this one.
                FileWriter fileWriter = new FileWriter(timefile);
                AsGpsRmcLeaf aRmcLast = (AsGpsRmcLeaf)this.m_RmcArray.get(this.m_RmcArray.size() - 1);
                fileWriter.write(java.lang.String.format("%d,%d %d", new object[] { java.lang.Long.valueOf(aRmcLast.mMillis), java.lang.Long.valueOf(aRmcLast.m_date), java.lang.Integer.valueOf(aRmcLast.m_timex10) }));
                fileWriter.close();
            }
            catch (IOException e)
            {
            }
        }
        int timeStart = 0;
        // Speeds are stored as km/h × 10, so 100 means 10 km/h. A log that starts and ends above
        // that is treated as laped data.
        if (((AsGpsRmcLeaf)m_RmcArray.get(0)).m_SpdKmhx10 > 100 && ((AsGpsRmcLeaf)m_RmcArray.get(m_RmcArray.size() - 1)).m_SpdKmhx10 > 100)
        {
            mIsLapedData = true;
        }
        for (int i = 0; i < m_RmcArray.size(); i++)
        {
            AsGpsRmcLeaf aRmc = (AsGpsRmcLeaf)m_RmcArray.get(i);
            // Points before the progressive cutoff are not part of any run.
            if (aRmc.mMillis < progressiveUnixtime)
            {
                continue;
            }
            // Until the speed threshold is passed, any point under 1 km/h moves the run start
            // forward, so standing time before departure is not included.
            if (groupOrg == -1 || (timeStart == 0 && aRmc.m_SpdKmhx10 < 10))
            {
                groupOrg = i;
                gurDstGo = -1;
                gurDstStop = -1;
                timeStart = 0;
            }
            // timeStart is set once the speed exceeds thSpd km/h. With thSpd = 20, that means
            // m_SpdKmhx10 above 200.
            if (aRmc.m_SpdKmhx10 > thSpd * 10)
            {
                timeStart = 1;
            }
            // The first point under 3 km/h after starting marks a possible stop. Its index and its
            // m_timex10 are recorded.
            if (timeStart != 0 && gurDstGo == -1 && aRmc.m_SpdKmhx10 < 30)
            {
                gurDstStop = i;
                gurDstGo = (int)aRmc.m_timex10;
            }
            // Speeding up past 5 km/h cancels the stop.
            if (gurDstGo > 0 && aRmc.m_SpdKmhx10 > 50)
            {
                gurDstGo = -1;
            }
            // A stop that lasts beyond thStopTimeSec closes the run at the stop point. With
            // thStopTimeSec = 20 and a stop marked at m_timex10 1200, the first later point above
            // 1400 closes it.
            if (timeStart != 0 && gurDstGo > 0 && aRmc.m_timex10 > gurDstGo + (thStopTimeSec * 10))
            {
                int end = gurDstStop;
                try
                {
                    // An exception is printed so that the remaining runs are still analyzed.
                    this.AryToMivalia(groupOrg, end);
                }
                catch (Exception e)
                {
                    java.lang.Throwable.instancehelper_printStackTrace(e);
                }
                mForloopCurrentPos++;
                groupOrg = -1;
                gurDstGo = -1;
                gurDstStop = -1;
                timeStart = 0;
            }
        }
        // A log that ends during a run sends that final run to the last point.
        if (timeStart != 0)
        {
            this.AryToMivalia(groupOrg, m_RmcArray.size() - 1);
        }

    }

    /**
     * 出力ファイル名の接頭辞の一覧を返す
     */
    public virtual java.util.ArrayList getOutputBaseNames()
    {
        // Returns the output prefixes in run order, and an empty list when there are none.
        ArrayList retary = new ArrayList();
        if (mResultHolderAry == null)
        {
            return retary;
        }
        for (int i = 0; i < mResultHolderAry.size(); i++)
        {
            retary.add(((ResultHolder)mResultHolderAry.get(i)).mFileNamePrefix);
        }
        return retary;
    }

    /// <summary>
    /// Lets the nested LaptimeMgr read the ";poi" patterns. The result is null when the dvp entry
    /// has none.
    /// </summary>
    internal static ArrayList GetPecPtnArray(LaplaceAnalyzer analyzer)
    {
        return analyzer.mPecPtnAry;
    }

    public class CrossTimeIndex : Object
    {

        public int mCrossIndex;
        internal LaplaceAnalyzer Analyzer;
        public double mCrossTime;

        public CrossTimeIndex(LaplaceAnalyzer la, double time, int index)
        {
            Analyzer = la;
            mCrossTime = -1f;
            mCrossIndex = -1;
            mCrossTime = time;
            mCrossIndex = index;
        }

    }

    /// <summary>
    /// Holds one run's crossings, finds the most frequent lap pattern, and splits the crossings
    /// into LapTime rows of one leg per pattern position. It also ranks the laps and each leg
    /// column, and keeps the top three laps and the best-best lap.
    /// </summary>
    public class LaptimeMgr : Object
    {
        internal LaplaceAnalyzer Analyzer;
        /// <summary>
        /// The most frequent lap pattern as comma-separated line ids, such as "0,1,2". mPecIdPtn
        /// holds the same ids as numbers, without any negative ones.
        /// </summary>
        private String mPtn = "";
        private int[] mPecIdPtn = null;
        internal ArrayList mCrossPecArray = null;

        internal ArrayList mLapTimeArray = null;
        internal LapTime mBestBest = null;
        internal LapTime mRealBest = null;
        internal LapTime mReal2ndBest = null;
        internal LapTime mReal3rdBest = null;

        /**
         * 周回ごとのラップタイム情報をJSONテキストで返却します
         */
        public virtual string toStringLaptimeInfo()
        {
            StringBuilder retsb = new StringBuilder("[");
            // Before buildLapMap, or without laps, this returns "" rather than "[]".
            if (mLapTimeArray == null) { return ""; }
            if (Analyzer.mIsBestlapOnly)
            {
                for (int i = 0; i < mLapTimeArray.size(); i++)
                {
                    if (((LapTime)mLapTimeArray.get(i)).mRank == 1)
                    {
                        retsb.append(((LapTime)mLapTimeArray.get(i)).toString());
                        break;
                    }
                }
            }
            else
            {
                for (int i = 0; i < mLapTimeArray.size(); i++)
                {
                    retsb.append(((LapTime)mLapTimeArray.get(i)).toString());
                    if (i < mLapTimeArray.size() - 1) { retsb.append(",\r\n"); }
                }
            }
            retsb.append("]");
            return retsb.toString();
        }

        /**
	     * ベストベストラップを、あらわすJSONテキスト（0.001秒単位）を返却します
	     */
        public virtual String toStringBestBestTimeInfo()
        {
            StringBuilder retsb = new StringBuilder("");
            // Walks column by column. Ranks in a column are unique, so at most one leg per column
            // is taken. Legs of 30.100 s and 45.200 s give "75.300",1,"30.100",1,"45.200",1.
            if (mLapTimeArray.size() < 1) { return ""; }
            // The column count comes from the first lap. buildLapMap stores laps that have one leg
            // per pattern position.
            int colmcnt = ((LapTime)mLapTimeArray.get(0)).mDiffArray.size();
            if (colmcnt < 1) { return ""; }
            double totalsec = 0.0f;
            for (int i = 0; i < colmcnt; i++)
            {
                for (int j = 0; j < mLapTimeArray.size(); j++)
                {
                    DiffTime dt = (DiffTime)((LapTime)mLapTimeArray.get(j)).mDiffArray.get(i);
                    if (dt.mRank == 1)
                    {
                        retsb.append(",\"");
                        retsb.append(dt.getLaptimeString());
                        retsb.append("\",1");
                        totalsec = totalsec + dt.getDiffTimeSec();
                    }
                }
            }
            return java.lang.String.format("\"%.3f", new object[] { java.lang.Double.valueOf(totalsec) })
                    + "\",1" + retsb.toString();
        }

        public LaptimeMgr(LaplaceAnalyzer la, ArrayList crossPecAry)
        {
            Analyzer = la;
            mPtn = "";
            mPecIdPtn = null;
            mCrossPecArray = null;
            mLapTimeArray = null;
            mBestBest = null;
            mRealBest = null;
            mReal2ndBest = null;
            mReal3rdBest = null;
            // The list is kept as given, so it is the same instance as the analyzer's
            // mCrossPecArray.
            mCrossPecArray = crossPecAry;
        }

        /// <summary>
        /// Deep copy bound to another analyzer. Crossings, laps, best-best and real-best become new
        /// objects, so the copied real best is a separate object from the matching entry in the
        /// copied lap list. The pattern array is shared.
        /// </summary>
        public LaptimeMgr(LaplaceAnalyzer la, LaptimeMgr laptimeMgr)
        {
            Analyzer = la;
            mPtn = "";
            mPecIdPtn = null;
            mCrossPecArray = null;
            mLapTimeArray = null;
            mBestBest = null;
            mRealBest = null;
            mReal2ndBest = null;
            mReal3rdBest = null;
            mPtn = laptimeMgr.mPtn;
            mPecIdPtn = laptimeMgr.mPecIdPtn;
            if (laptimeMgr.mCrossPecArray != null)
            {
                mCrossPecArray = new ArrayList();
                for (int i = 0; i < laptimeMgr.mCrossPecArray.size(); i++)
                {
                    mCrossPecArray.add(new Pec((Pec)laptimeMgr.mCrossPecArray.get(i)));
                }
            }
            if (laptimeMgr.mLapTimeArray != null)
            {
                mLapTimeArray = new ArrayList();
                for (int i = 0; i < laptimeMgr.mLapTimeArray.size(); i++)
                {
                    mLapTimeArray.add(new LapTime(la, (LapTime)laptimeMgr.mLapTimeArray.get(i)));
                }
            }
            if (laptimeMgr.mBestBest != null)
            {
                mBestBest = new LapTime(la, laptimeMgr.mBestBest);
            }
            if (laptimeMgr.mRealBest != null)
            {
                mRealBest = new LapTime(la, laptimeMgr.mRealBest);
            }
        }

        /**
         * 線群のpecパターンを解析
         */
        public virtual string solvPathPtn()
        {
            HashMap cntmap = new HashMap();
            int firstPecIndex = 0;
            String prepasscase = "0,";
            for (int i = 0; i < mCrossPecArray.size(); i++)
            {
                int pointindex = ((Pec)mCrossPecArray.get(i)).mPecId;
                if (firstPecIndex == 0)
                {
                    // スタート地点から走り出した線群を見つけるのを待つ
                    if (pointindex == 0)
                    {
                        firstPecIndex = 1;
                    }
                    continue;
                }
                if (pointindex == 0)
                {
                    // 正規化
                    prepasscase = java.lang.String.instancehelper_replaceAll(prepasscase, ",$", "");
                    // 登録
                    if (cntmap.containsKey(prepasscase))
                    {
                        cntmap.put(prepasscase, java.lang.Integer.valueOf(((java.lang.Integer)cntmap.get(prepasscase)).intValue() + 1));
                    }
                    else
                    {
                        cntmap.put(prepasscase, java.lang.Integer.valueOf(1));
                    }
                    prepasscase = "";
                }
                prepasscase = prepasscase + java.lang.String.format("%d,", new object[] { java.lang.Integer.valueOf(pointindex) });
            }
            mPtn = "";
            int maxval = 0;
            Set keys = cntmap.keySet();
            Iterator it = keys.iterator();
            // The sequence with the highest count wins. On a tie, the one met first in HashMap
            // order stays.
            while (it.hasNext())
            {
                String retstr = (String)it.next();
                int cnt = ((java.lang.Integer)cntmap.get(retstr)).intValue();
                if (cnt > maxval)
                {
                    mPtn = retstr;
                    maxval = cnt;
                }
            }
            // With no closed sequence the result is "". mPecIdPtn then stays null and buildLapMap
            // stores no laps.
            if (String.CompareOrdinal(mPtn, "") == 0)
            {
                return "";
            }

            String resStr = "";
            // A pattern with a negative id is looked up among the ";poi" patterns by exact text,
            // and the last match gives the layout name.
            if (mPtn.Contains("-"))
            {
                for (int i = 0; i < LaplaceAnalyzer.GetPecPtnArray(Analyzer).size(); i++)
                {
                    String pecKey = ((PecPtn)LaplaceAnalyzer.GetPecPtnArray(Analyzer).get(i)).mPecPtnStr;
                    if (pecKey.Equals(mPtn))
                    {
                        resStr = ((PecPtn)LaplaceAnalyzer.GetPecPtnArray(Analyzer).get(i)).mPoiName;
                    }
                }
            }
            // Keeps only the non-negative ids: "0,-1,2" becomes [0, 2].
            String[] resary = java.lang.String.instancehelper_split(mPtn, ",");
            int ncnt = 0;
            for (int i = 0; i < resary.Length; i++)
            {
                if (java.lang.Integer.parseInt(resary[i]) >= 0)
                {
                    ncnt++;
                }
            }
            mPecIdPtn = new int[ncnt];
            ncnt = 0;
            for (int i = 0; i < resary.Length; i++)
            {
                if (java.lang.Integer.parseInt(resary[i]) >= 0)
                {
                    mPecIdPtn[ncnt] = java.lang.Integer.parseInt(resary[i]);
                    ncnt++;
                }
            }

            return resStr;
        }

        /**
         * LapTime のリストを作成
         */
        public virtual void buildLapMap()
        {
            mLapTimeArray = new ArrayList();

            int ptnPos = 0;
            // Laps are built from neighbouring crossings. A negative-id crossing is never the
            // start of a leg, and as the end of a leg it is replaced by the next crossing with a
            // non-negative id, or by the last crossing.
            LapTime tmpLapTime = new LapTime(Analyzer);
            for (int i = 1; i < mCrossPecArray.size(); i++)
            {
                Pec preP = (Pec)mCrossPecArray.get(i - 1);
                if (preP.mPecId < 0)
                {
                    continue;
                }
                Pec p = (Pec)mCrossPecArray.get(i);
                int j22 = 1;
                while (p.mPecId < 0)
                {
                    if (i + j22 >= mCrossPecArray.size())
                    {
                        break;
                    }
                    p = (Pec)mCrossPecArray.get(i + j22);
                    j22++;
                }

                // The expected leg runs from pattern position prePtnPos to ptnPos, treating the
                // pattern as circular. The very first expected leg is the closing one, from the
                // last id to id 0.
                int prePtnPos = getPrevPos(ptnPos);
                if (mPecIdPtn == null)
                {
                    continue;
                }
                if (mPecIdPtn.Length < 2)
                {
                    continue;
                }
                // A leg matching the first pattern leg starts a new lap. The lap in progress is
                // stored only when it has exactly one leg per pattern position. With pattern
                // [0,1,2] and crossings 0,1,2,0,1, the legs 0→1, 1→2 and 2→0 form a stored lap
                // when the second 0→1 arrives.
                if (preP.mPecId == mPecIdPtn[0] && p.mPecId == mPecIdPtn[1])
                {
                    if (tmpLapTime.mDiffArray.size() == mPecIdPtn.Length)
                    {
                        mLapTimeArray.add(tmpLapTime);
                    }
                    tmpLapTime = new LapTime(Analyzer);
                }
                if (preP.mPecId == mPecIdPtn[prePtnPos] && p.mPecId == mPecIdPtn[ptnPos])
                {
                    tmpLapTime.addDiffTime(preP, p);
                    ptnPos = getNextPos(ptnPos);
                }
                else
                {
                    // For an unexpected leg, each pattern position from the current leg count
                    // onward gets either the matching leg or an empty leg, until a position whose
                    // id equals the current crossing. Position tracking resumes after that
                    // position.
                    for (int j = tmpLapTime.mDiffArray.size() + 1; j < mPecIdPtn.Length; j++)
                    {
                        if (preP.mPecId == mPecIdPtn[j - 1] && p.mPecId == mPecIdPtn[j])
                        {
                            tmpLapTime.addDiffTime(preP, p);
                        }
                        else
                        {
                            tmpLapTime.addDiffTime(null, null);
                        }
                        if (p.mPecId == mPecIdPtn[j])
                        {
                            ptnPos = getNextPos(j);
                            break;
                        }
                    }
                }
            }
            // The last lap is padded with empty legs up to the pattern length and stored even when
            // incomplete, so ranking sees a full row.
            if (tmpLapTime.mDiffArray.size() > 0)
            {
                for (int m = tmpLapTime.mDiffArray.size(); m < mPecIdPtn.Length; m++)
                {
                    tmpLapTime.addDiffTime(null, null);
                }
                mLapTimeArray.add(tmpLapTime);
            }

            updateRank();

        }

        /**
         * @return 実周回のベストラップを返却
         */
        public virtual LapTime getRealBest()
        {
            return mRealBest;
        }

        /**
         * @return ベストベストラップを返却
         */
        public virtual LapTime getBestBest()
        {
            return mBestBest;
        }

        /// <summary>
        /// Circular step back through the pattern: for length 3, position 0 gives 2.
        /// </summary>
        protected internal virtual int getPrevPos(int pos)
        {
            int ptnPrePos = pos - 1;
            if (ptnPrePos < 0)
            {
                if (mPecIdPtn == null)
                {
                    return 0;
                }
                ptnPrePos = mPecIdPtn.Length - 1;
            }
            return ptnPrePos;
        }

        /// <summary>
        /// Circular step forward: for length 3, position 2 gives 0. The pattern must be set.
        /// </summary>
        protected internal virtual int getNextPos(int pos)
        {
            int ptnNextPos = pos + 1;
            if (ptnNextPos > mPecIdPtn.Length - 1)
            {
                ptnNextPos = 0;
            }
            return ptnNextPos;
        }

        /**
         * Ranking 順を、LapTime、DiffTimeについた、rankフィールドに記録する
         */
        public virtual void updateRank()
        {
            // テーブルの列分まわす
            mBestBest = new LapTime(Analyzer);
            // mBestBest is always replaced, so even without a pattern it is an empty lap and never
            // null.
            if (mPecIdPtn == null)
            {
                return;
            }
            for (int colIndex = 0; colIndex < mPecIdPtn.Length; colIndex++)
            {
                ArrayList sortList = new ArrayList();
                for (int rowIndex = 0; rowIndex < mLapTimeArray.size(); rowIndex++)
                {
                    LapTime lpAnalyzed = (LapTime)mLapTimeArray.get(rowIndex);
                    // Each column holds one leg per lap, in the order DiffTimeComparer sorts them.
                    // Ranks count from 1, and the rank-1 leg object itself is added to the
                    // best-best lap.
                    sortList.add(lpAnalyzed.mDiffArray.get(colIndex));
                }
                Collections.sort(sortList, new DiffTimeComparer(this));

                for (int k = 0; k < sortList.size(); k++)
                {
                    double sec = (double)((DiffTime)sortList.get(k)).getDiffTimeSec();
                    ((DiffTime)sortList.get(k)).mRank = k + 1;
                    if (k == 0)
                    {
                        mBestBest.addDiffTime((DiffTime)sortList.get(k));
                    }
                }
            }
            // リザルトの row 分まわす
            ArrayList sortLists = new ArrayList();
            for (int i = 0; i < mLapTimeArray.size(); i++)
            {
                sortLists.add(mLapTimeArray.get(i));
            }
            // Whole laps are ranked the same way. The first three after sorting become the real
            // best, second and third.
            Collections.sort(sortLists, new LapTimeComparer(this));
            for (int k = 0; k < sortLists.size(); k++)
            {
                double sec = (double)((LapTime)sortLists.get(k)).getLaptime();
                ((LapTime)sortLists.get(k)).mRank = (k + 1);
                if (k == 0)
                {
                    mRealBest = (LapTime)sortLists.get(k);
                }
                if (k == 1)
                {
                    mReal2ndBest = (LapTime)sortLists.get(k);
                }
                if (k == 2)
                {
                    mReal3rdBest = (LapTime)sortLists.get(k);
                }
            }

        }

        /**
         * 周回ごとのラップタイムを文字列のリストで返却
         * @return
         */
        public virtual ArrayList toArrayStringLaptimeInfo()
        {
            ArrayList rowList = new ArrayList();
            // Returns null when no laps have been built, unlike the string form, which returns "".
            if (mLapTimeArray == null) { return null; }
            if (Analyzer.mIsBestlapOnly)
            {
                for (int i = 0; i < mLapTimeArray.size(); i++)
                {
                    if (((LapTime)mLapTimeArray.get(i)).mRank == 1)
                    {
                        rowList.add(((LapTime)mLapTimeArray.get(i)).toArrayString());
                        break;
                    }
                }
            }
            else
            {
                for (int i = 0; i < mLapTimeArray.size(); i++)
                {
                    rowList.add(((LapTime)mLapTimeArray.get(i)).toArrayString());
                }
            }
            return rowList;
        }

        /**
	     * ベストベストラップを、文字列のリスト（0.001秒単位）で返却します
	     */
        public virtual ArrayList toArrayStringBestBestTimeInfo()
        {
            ArrayList colList = new ArrayList();
            ArrayList rowList = new ArrayList();
            if (mLapTimeArray.size() < 1) { return rowList; }
            int colmcnt = ((LapTime)mLapTimeArray.get(0)).mDiffArray.size();
            if (colmcnt < 1) { return rowList; }
            double totalsec = 0.0f;
            for (int i = 0; i < colmcnt; i++)
            {
                for (int j = 0; j < mLapTimeArray.size(); j++)
                {
                    DiffTime dt = (DiffTime)((LapTime)mLapTimeArray.get(j)).mDiffArray.get(i);
                    if (dt.mRank == 1)
                    {
                        colList.add(dt.getLaptimeString());
                        totalsec = totalsec + dt.getDiffTimeSec();
                    }
                }
            }
            // The row is "-", then the total of the rank-1 legs in seconds with three decimals,
            // then one string per leg.
            rowList.add("-");
            rowList.add(java.lang.String.format("%.3f", new object[] { java.lang.Double.valueOf(totalsec) }));
            for (int i = 0; i < colList.size(); i++)
            {
                rowList.add((String)colList.get(i));
            }
            return rowList;
        }
    }

    public class LapTime : Object
    {
        internal LaplaceAnalyzer Analyzer;
        /// <summary>
        /// 999999999 marks a lap that updateRank has not ranked yet.
        /// </summary>
        public int mRank = 999999999;
        public ArrayList mDiffArray = null;
        public bool mIsFixed = false;
        public double laptimeFromUnixTimeMillis = 0;
        public double laptimeToUnixTimeMillis = 0;

        /**
	     * 周回のラップタイム（秒）を返却。
	     * 算出できない場合は非常に大きな値を返却する。
	     */
        public virtual double getLaptime()
        {
            // 31 × 24 × 3600 × 1000.0 = 2,678,400,000 is returned whenever the time cannot be
            // computed, so such laps compare as slowest. A crossing time of -1 counts as missing.
            if (mDiffArray.size() == 0)
            {
                return 31 * 24 * 3600 * 1000.0;
            }
            if (((DiffTime)mDiffArray.get(0)).mFrom == null)
            {
                return 31 * 24 * 3600 * 1000.0;
            }
            if (((DiffTime)mDiffArray.get(mDiffArray.size() - 1)).mTo == null)
            {
                return 31 * 24 * 3600 * 1000.0;
            }
            double startTimeSec = ((DiffTime)mDiffArray.get(0)).mFrom.mCrossTimeMillis;
            if (startTimeSec == -1)
            {
                return 31 * 24 * 3600 * 1000.0;
            }
            double endTimeSec = ((DiffTime)mDiffArray.get(mDiffArray.size() - 1)).mTo.mCrossTimeMillis;
            if (endTimeSec == -1)
            {
                return 31 * 24 * 3600 * 1000.0;
            }
            if (startTimeSec > endTimeSec)
            {
                return 31 * 24 * 3600 * 1000.0;
            }
            // These fields are set only on success, and AryToMivalia reads them right after
            // calling this. From 100,000 ms to 178,123 ms gives 78.123 s.
            laptimeFromUnixTimeMillis = startTimeSec;
            laptimeToUnixTimeMillis = endTimeSec;
            return (endTimeSec - startTimeSec) / 1000.0;
        }

        public virtual void addDiffTime(DiffTime diff)
        {
            if (diff == null)
            {
                return;
            }
            if (mIsFixed)
            {
                return;
            }
            if (diff.mTo != null && diff.mTo.mPecId == 0 && mDiffArray.size() > 0 &&
                    ((DiffTime)mDiffArray.get(0)).mFrom != null)
            {
                mIsFixed = true;
            }
            mDiffArray.add(diff);
        }

        /**
         * ラップタイムを表示用の文字列で返却
         * @return
         */
        public virtual String getLaptimeString()
        {
            double seconds = getLaptime();
            // Any value at or above the sentinel prints as " - ".
            if (seconds >= 31 * 24 * 3600 * 1000.0) { return " - "; }
            return java.lang.String.format("%.3f", new object[] { java.lang.Double.valueOf(seconds) });
        }

        public LapTime(LaplaceAnalyzer la)
        {
            Analyzer = la;
            mRank = 999999999;
            mDiffArray = null;
            mIsFixed = false;
            laptimeFromUnixTimeMillis = 0;
            laptimeToUnixTimeMillis = 0;
            mDiffArray = new ArrayList();
        }

        public LapTime(LaplaceAnalyzer la, LapTime lapTime)
        {
            Analyzer = la;
            mRank = 999999999;
            mDiffArray = null;
            mIsFixed = false;
            laptimeFromUnixTimeMillis = 0;
            laptimeToUnixTimeMillis = 0;
            // The legs are copied deeply. The from/to times stay 0 until getLaptime runs on the
            // copy.
            mRank = lapTime.mRank;
            mIsFixed = lapTime.mIsFixed;
            if (lapTime.mDiffArray != null)
            {
                mDiffArray = new ArrayList();
                for (int i = 0; i < lapTime.mDiffArray.size(); i++)
                {
                    mDiffArray.add(new DiffTime(la, (DiffTime)lapTime.mDiffArray.get(i)));
                }
            }
        }

        public virtual void addDiffTime(Pec from, Pec to)
        {
            DiffTime aDiffTime = new DiffTime(Analyzer, from, to);
            addDiffTime(aDiffTime);
        }

        public virtual String toString()
        {
            StringBuilder retsb = new StringBuilder("");
            if (mDiffArray == null) { return ""; }
            int cnt = mDiffArray.size();
            if (cnt == 0)
            {
                return "";
            }
            // The row is ["start time","lap",rank,"leg",rank,...]. If the first leg has no start,
            // the first leg that has one supplies the time, with "-" and rank 9999 in place of the
            // lap.
            if (((DiffTime)mDiffArray.get(0)).mFrom != null)
            {
                retsb.append("[\"" + Pec.getCrossHHMMSSString(((DiffTime)mDiffArray.get(0)).mFrom.mCrossTimeMillis) + "\"");
                retsb.append(",\"" + getLaptimeString() + java.lang.String.format("\",%d",
                        new object[] { java.lang.Integer.valueOf(mRank) }));
            }
            else
            {
                for (int i = 0; i < cnt; i++)
                {
                    if (((DiffTime)mDiffArray.get(i)).mFrom != null)
                    {
                        retsb.append("[\"" + Pec.getCrossHHMMSSString(((DiffTime)mDiffArray.get(i)).mFrom.mCrossTimeMillis) + "\"");
                        retsb.append(",\"-\",9999");
                        break;
                    }
                }
            }
            for (int i = 0; i < cnt; i++)
            {
                DiffTime dt = (DiffTime)mDiffArray.get(i);
                retsb.append(",\"" + dt.getLaptimeString() + java.lang.String.format("\",%d",
                        new object[] { java.lang.Integer.valueOf(dt.mRank) }));
            }
            retsb.append("]");
            return retsb.toString();
        }

        /**
         * 
         * @return <br/>
         * 18:06:24<br/>
         * 54.218<br/>
         * 1<br/>
         * Min 1:17.163<br/>
         * Max 1:19.344<br/>
         * 1:17.663<br/>
         * 1:17.300<br/>
         * 1:17.163<br/>
         * 1:19.344<br/>
         * @since 20130415-01 修正
         */
        public virtual java.util.ArrayList toArrayString()
        {
            ArrayList retList = new ArrayList();
            if (mDiffArray == null) { return retList; }
            int cnt = mDiffArray.size();
            if (cnt == 0)
            {
                return retList;
            }
            // The same row as toString, as a flat list of strings in which time and rank are
            // joined by a comma.
            if (((DiffTime)mDiffArray.get(0)).mFrom != null)
            {
                retList.add(Pec.getCrossHHMMSSString(((DiffTime)mDiffArray.get(0)).mFrom.mCrossTimeMillis));
                retList.add(getLaptimeString() + java.lang.String.format(",%d",
                        new object[] { java.lang.Integer.valueOf(mRank) }));
            }
            else
            {
                for (int i = 0; i < cnt; i++)
                {
                    if (((DiffTime)mDiffArray.get(i)).mFrom != null)
                    {
                        retList.add(Pec.getCrossHHMMSSString(((DiffTime)mDiffArray.get(i)).mFrom.mCrossTimeMillis));
                        retList.add("-,9999");
                        break;
                    }
                }
            }
            for (int i = 0; i < cnt; i++)
            {
                DiffTime dt = (DiffTime)mDiffArray.get(i);
                retList.add(dt.getLaptimeString() + java.lang.String.format(",%d",
                        new object[] { java.lang.Integer.valueOf(dt.mRank) }));
            }
            return retList;
        }
    }

    public class ResultHolder : Object
    {
        internal LaplaceAnalyzer Analyzer;
        public String mFileNameNoExt;
        public ResultHelper resultHelpter;
        public String mFileNamePrefix;
        public String mPoi;
        public String mOPoi;
        public String mRmcWriter;
        public String mLapWriter;
        public String mOutputFileName;
        public double mBestLap;
        public double mStartMillis;
        public double mStopMillis;
        /// <summary>
        /// Nine slots, three per rank: lap seconds, start ms, end ms. A zero start or end means the
        /// rank is absent.
        /// </summary>
        public double[] mBest3FromToTimeMillisAry;

        public ResultHolder(LaplaceAnalyzer la, String lapWriter, String rmcWriter, String poi,
                               String oPoi, String prefix, String name, double bestlap, double start, double stop, ResultHelper resultHelpter)
        {
            Analyzer = la;
            mLapWriter = "";
            mRmcWriter = "";
            mPoi = "";
            mOPoi = "";
            mFileNamePrefix = "";
            mOutputFileName = "";
            mStartMillis = 0;
            mStopMillis = 0;
            // mBestLap is in seconds. writeResultToFile compares it with the stored best file.
            mBestLap = 1e16;
            mBest3FromToTimeMillisAry = new double[9] { 0,0,0, 0,0,0, 0,0,0};
            mLapWriter = lapWriter;
            mRmcWriter = rmcWriter;
            mPoi = poi;
            mOPoi = oPoi;
            mFileNamePrefix = prefix;
            mFileNameNoExt = name;
            mBestLap = bestlap;
            mStartMillis = start;
            mStopMillis = stop;
            this.resultHelpter = resultHelpter;
        }

        /// <summary>
        /// Two holders match only when both the course name and the layout name are exactly equal.
        /// An empty layout name matches only another empty one.
        /// </summary>
        public virtual bool isSamePoi(ResultHolder holder)
        {
            if (String.CompareOrdinal(mPoi, holder.mPoi) != 0)
            {
                return false;
            }
            if (String.CompareOrdinal(mOPoi, holder.mOPoi) != 0)
            {
                return false;
            }
            return true;
        }
    }

    public class PecPtn : Object
    {
        internal LaplaceAnalyzer Analyzer;
        public String mPecPtnStr;
        public String mPoiName;

        public PecPtn(LaplaceAnalyzer la, String dvpline)
        {
            Analyzer = la;
            mPoiName = "";
            mPecPtnStr = "";
            // Splits into at most three fields, so the pattern keeps its commas:
            // ";poi,name,0,-1,2" gives name "name" and pattern "0,-1,2". Lines with fewer fields
            // leave both strings empty.
            String[] strs = java.lang.String.instancehelper_split(dvpline, ",", 3);
            if (strs.Length < 3)
            {
                return;
            }
            mPoiName = strs[1];
            mPecPtnStr = strs[2];
        }
    }

    public class DiffTime : Object
    {
        internal LaplaceAnalyzer Analyzer;
        /// <summary>
        /// Either end may be null for a leg that buildLapMap padded in.
        /// </summary>
        public Pec mFrom = null;
        public Pec mTo = null;
        public int mRank = 999999999;

        /**
         * mFromからmToに到達するまでの秒数で指定される
         * @return
         */
        public virtual double getDiffTimeSec()
        {
            if (mFrom == null)
            {
                return 31 * 24 * 3600 * 1000.0;
            }
            if (mTo == null)
            {
                return 31 * 24 * 3600 * 1000.0;
            }
            // The seconds between the two crossings. A missing end or a negative difference gives
            // the same sentinel used by LapTime.
            double sec = (double)(Pec.timeDiffMillsec(mFrom, mTo) / 1000.0);
            if (sec < 0.0f)
            {
                return 31 * 24 * 3600 * 1000.0;
            }
            return sec;
        }

        public DiffTime(LaplaceAnalyzer la, Pec from, Pec to)
        {
            Analyzer = la;
            mRank = 999999999;
            mFrom = null;
            mTo = null;
            mFrom = from;
            mTo = to;
        }

        public DiffTime(LaplaceAnalyzer la, DiffTime diffTime)
        {
            Analyzer = la;
            mRank = 999999999;
            mFrom = null;
            mTo = null;
            mRank = diffTime.mRank;
            if (diffTime.mFrom != null)
            {
                // Both crossings are copied, so the copy does not share Pec objects with the
                // source.
                mFrom = new Pec(diffTime.mFrom);
            }
            if (diffTime.mTo != null)
            {
                mTo = new Pec(diffTime.mTo);
            }
        }

        /**
         * 区間タイムを表示用の文字列で返却 20120327
         * @return
         */
        public virtual String getLaptimeString()
        {
            double seconds = getDiffTimeSec();
            if (seconds >= 31 * 24 * 3600 * 1000.0) { return " - "; }
            return java.lang.String.format("%.3f", new object[] { java.lang.Double.valueOf(seconds) });
        }
    }

    //- member -//
    public virtual void setIsHisoryEnable(bool flg)
    {
        int retFlag = flg ? 1 : 0;
        mIsHisoryEnable = (retFlag==1)?true:false;
    }

    public virtual void setIsBestBestDisable(bool flg)
    {
        int retFlag = flg ? 1 : 0;
        mIsBestBestDisable = (retFlag == 1) ? true : false;
    }
    
    public virtual void setIsBestlapOnly(bool flg) {
        int retFlag = flg ? 1 : 0;
        mIsBestlapOnly = (retFlag == 1) ? true : false;
    }
    public virtual void setIsOffsetDisable(bool flg)
    {
        int retFlag = flg ? 1 : 0;
        mIsOffsetDisable = (retFlag==1)?true:false;
    }

    public LaplaceAnalyzer(String filepath)
    {
        m_RmcArray = null;
        m_PecArray = null;
        mTmpRmcWriter = null;
        mTmpLapWriter = null;
        resultHelper = null;
        mResultHolderAry = new ArrayList();
        mFileNameNoExt = "";
        mIsLapedData = false;
        mIsBestBestDisable = false;
        mIsHisoryEnable = false;
        mIsProgressiveEnable = false;
        mIsOffsetDisable = false;
        mIsBestlapOnly = false;
        mMacAddress = "";
        mArgFilePath = "";
        mTimeStampFolderPath = "";
        mIsColor = true;
        mIsDpr = false;
        mForloopCurrentPos = 0;
        mPecSelector = null;
        mPoiName = "";
        mFilenamePrefix = "";
        mDvpCenterPointLonX128 = 0;
        mDvpCenterPointLatY128 = 0;
        mPecPtnAry = null;
        m_RoughCrossIndexArray = null;
        mAveLonX128 = 0;
        mAveLatY128 = 0;
        ofsLenM_X = 0;
        ofsLenM_Y = 0;
        mAveNum = 0;
        mIsAppendGxGy = false;
        mCrossPecArray = null;
        mOverridePoiName = "";
        mLaptimeMgr = null;
        // All fields are reset to their defaults before the path sets the name, the flags and the
        // points.
        mArgFilePath = filepath;
        File currentFile = new File(filepath);
        // Logs whose path contains "講師.mivalia" never build best-best data.
        if (filepath.Contains("講師.mivalia"))
        {
            mIsBestBestDisable = true;
        }
        String f_Name = currentFile.getName();
        // ".dpr" anywhere in the name marks the file type. Only a trailing extension is then
        // removed, for example "run1.mivalia" becomes "run1".
        if (f_Name.Contains(".dpr"))
        {
            mIsDpr = true;
            f_Name = java.lang.String.instancehelper_replaceAll(f_Name, ".dpr$", "");
            f_Name = java.lang.String.instancehelper_replaceAll(f_Name, ".DPR$", "");
        }
        f_Name = java.lang.String.instancehelper_replaceAll(f_Name, ".mivalia$", "");
        f_Name = java.lang.String.instancehelper_replaceAll(f_Name, ".MIVALIA$", "");
        f_Name = java.lang.String.instancehelper_replaceAll(f_Name, ".dp3x$", "");// 20130518-01
        f_Name = java.lang.String.instancehelper_replaceAll(f_Name, ".DP3X$", "");// 20130518-01
        mFileNameNoExt = f_Name;
        this.m_RmcArray = new ArrayList();
        java.io.FileInputStream mivalia = null;
        try
        {
            if (java.lang.String.instancehelper_matches(filepath, ".*\\.dp3x$") ||
                    java.lang.String.instancehelper_matches(filepath, ".*\\.DP3X$"))
            {
                // 20130518-01
                jp.mivalia.dp3x.Dp3xManager dp3x = new jp.mivalia.dp3x.Dp3xManager(currentFile);
                this.mMacAddress = dp3x.getMacAddress();
                ArrayList arrayAry = dp3x.getFieldOrigineAry();
                for (int i = 0; i < arrayAry.size(); i++)
                {
                    // Entries with the same time as the previous one are skipped, so no stretch is
                    // read twice.
                    if (i > 0)
                    {
                        if (((jp.mivalia.dp3x.FieldOrigine)arrayAry.get(i)).unixtimems
                            == ((jp.mivalia.dp3x.FieldOrigine)arrayAry.get(i - 1)).unixtimems)
                        {
                            continue;
                        }
                    }
                    long unixtime = ((jp.mivalia.dp3x.FieldOrigine)arrayAry.get(i)).unixtimems;
                    int itval = 0;
                    // Points are read at the entry's time and then one interval further each step,
                    // until the reader returns null.
                    jp.mivalia.cr.model.CrCarInfo carInfo = dp3x.GetCarInfoAtTime(unixtime);
                    while (carInfo != null)
                    {
                        String str = jp.mivalia.dp3x.Dp3xManager.readPointAsRmc(carInfo);
                        AsGpsRmcLeaf rmc = new AsGpsRmcLeaf(str);
                        this.m_RmcArray.add(rmc);
                        itval
                                = itval + dp3x.getInterval();
                        carInfo = dp3x.GetCarInfoAtTime(unixtime + itval);
                    }
                }
                dp3x.close();
            }
            else
            {
                mivalia = new java.io.FileInputStream(currentFile);
                Dp3BinParser parser = new Dp3BinParser(mivalia, mIsDpr);
                parser.parseHeader();
                mMacAddress = parser.getMacAddressString();
                String str = parser.readPointAsRmc();
                // The parser returns an empty string at the end of the data.
                while (str.Length > 0)
                {
                    this.m_RmcArray.add(new AsGpsRmcLeaf(str));
                    str = parser.readPointAsRmc();
                }
                mivalia.close();
            }
        }
        catch (java.io.FileNotFoundException e)
        {

        }
        catch (java.io.IOException e)
        {
        }
        finally
        {
            if (mivalia != null)
            {
                try
                {
                    mivalia.close();
                }
                catch (java.io.IOException e)
                {

                }
            }
        }
    }

    /// <summary>
    /// Incremental mean: a mean of 100 over one sample plus a new value of 110 gives 105 over two
    /// samples.
    /// </summary>
    private void _AverageCenterPoint(long orgX, long orgY)
    {
        mAveLonX128 = (mAveLonX128 * mAveNum + orgX) / (mAveNum + 1);
        mAveLatY128 = (mAveLatY128 * mAveNum + orgY) / (mAveNum + 1);
        mAveNum++;
    }

    /// <summary>
    /// Formats one point as [seconds, x, y, speed, gx, gy]. x and y are distances from the dvp
    /// centre, negative to the west or south, scaled by 10. A distance of 12.36 gives 124.
    /// </summary>
    private String getWriteString(AsGpsRmcLeaf carStatus, double ofsSec, double ofsRelativeMillis)
    {
        double lonkm = FLSingleton.getLineLength128(mDvpCenterPointLonX128,
                mDvpCenterPointLatY128, carStatus.m_LonX128,
                mDvpCenterPointLatY128);
        double latkm = FLSingleton.getLineLength128(mDvpCenterPointLonX128,
                mDvpCenterPointLatY128, mDvpCenterPointLonX128,
                carStatus.m_LatY128);
        if (carStatus.m_LonX128 < mDvpCenterPointLonX128)
        {
            lonkm = lonkm * -1;
        }
        if (carStatus.m_LatY128 < mDvpCenterPointLatY128)
        {
            latkm = latkm * -1;
        }
        // Time is measured from ofsSec and shifted by ofsRelativeMillis: a point at 125,400 ms
        // with ofsSec 100,000 and no shift prints 25.400.
        double relativeTimeFlt
            = ((double)carStatus.mMillis - ofsSec) + ofsRelativeMillis;
        String writeStr = java.lang.String.format(
                "[%.3f,%d,%d,%.1f,%.2f,%.2f]", new object[] { java.lang.Double.valueOf(relativeTimeFlt / 1000),
                java.lang.Integer.valueOf((int)(lonkm * 10 + 0.5)), java.lang.Integer.valueOf((int)(latkm * 10 + 0.5)),
                java.lang.Float.valueOf(carStatus.getSpdKmh()), java.lang.Float.valueOf(carStatus.mGx), java.lang.Float.valueOf(carStatus.mGy) });
        return writeStr;
    }

    /**
     * rmcArrayにある、carstatusを、指定範囲で書き込み
     * @return 範囲を超えた位置
     */
    private int rmcWriter(double st, double stopFake, double ofsRelativeMillis, int fromIndex)
    {
        // Writes points whose GPS time lies in [st, stopFake], starting at fromIndex. It returns
        // the index of the first point past the stop, or the list size when the log ends first.
        long startMillis = (long)st;
        long stopMillis = (long)stopFake;
        int i = fromIndex;
        for (; i < m_RmcArray.size(); i++)
        {
            AsGpsRmcLeaf tmpRmc = (AsGpsRmcLeaf)m_RmcArray.get(i);
            if (tmpRmc.getGpsMillis() < startMillis)
            {
                continue;
            }
            if (tmpRmc.getGpsMillis() > stopMillis)
            {
                return i;
            }
            String res = getWriteString(tmpRmc, st, ofsRelativeMillis);
            res = res + ",\r\n";
            mTmpRmcWriter.append(res);
            this.resultHelper.appendJsCoor(res);
        }
        return i;
    }

    /**
     * rmcArrayにある、carstatusを区間の始点・終点付きで書き込み
     */
    private void _writeRmcToFile(LapTime lap, double orgMSec, double dstMSec, int listFrom, int listTo, double totalMSec)
    {
        // The first point at or after the start gets the position of the start crossing. Its time
        // is measured from its own time, so it prints exactly the accumulated offset totalMSec.
        int i = 0;
        for (i = 0; i < m_RmcArray.size(); i++)
        {
            AsGpsRmcLeaf rmc = (AsGpsRmcLeaf)m_RmcArray.get(i);
            if (rmc.getGpsMillis() < orgMSec)
            {
                continue;
            }
            AsGpsRmcLeaf orgLeaf = new AsGpsRmcLeaf(rmc);
            orgLeaf.m_LonX128 = (int)((DiffTime)lap.mDiffArray.get(listFrom)).mFrom.mLonXCross_128;
            orgLeaf.m_LatY128 = (int)((DiffTime)lap.mDiffArray.get(listFrom)).mFrom.mLatYCross_128;
            String tmp = getWriteString(orgLeaf, orgLeaf.mMillis, totalMSec);
            tmp = tmp + ",\r\n";
            mTmpRmcWriter.append(tmp);
            this.resultHelper.appendJsCoor(tmp);
            break;
        }
        i = rmcWriter(orgMSec, dstMSec, totalMSec, i);
        {
            // The point after the range gets the position and time of the end crossing. It is
            // written without a trailing comma, so the caller's "]]" closes the array.
            AsGpsRmcLeaf rmc = (AsGpsRmcLeaf)m_RmcArray.get(i);
            AsGpsRmcLeaf orgLeaf2 = new AsGpsRmcLeaf(rmc);
            orgLeaf2.m_LonX128
                    = (int)((DiffTime)lap.mDiffArray.get(listTo)).mTo.mLonXCross_128;
            orgLeaf2.m_LatY128
                    = (int)((DiffTime)lap.mDiffArray.get(listTo)).mTo.mLatYCross_128;
            orgLeaf2.mMillis = (long)((DiffTime)lap.mDiffArray.get(listTo)).mTo.mCrossTimeMillis;
            String data = getWriteString(orgLeaf2, orgMSec, totalMSec);
            mTmpRmcWriter.append(data);
            this.resultHelper.appendJsCoor(data);
        }
    }

    /**
     * 引数インスタンスからjsファイル、poiに対応するindex.htmlを出力する
     */
    public static void writeResultToFile(LaplaceAnalyzer analyzer)
    {
        // Wraps one analyzer in a list so that the list writer can be used.
        ArrayList ary = new ArrayList();
        ary.add(analyzer);
        LaplaceAnalyzer.writeResultToFile(ary);
    }

    /**
     * ts版dp3fileへの書きくだし 20120525
     */
    public virtual void ToDp3Binary(DataOutputStream bw, int org, int dst)
    {
        // Records where the date changes inside [org, dst), as pairs of date and point offset from
        // org. The first point's date is paired with offset 0.
        ArrayList dateAry = new ArrayList();
        ArrayList versAry = new ArrayList();

        dateAry.add(java.lang.Long.valueOf(((AsGpsRmcLeaf)m_RmcArray.get(org)).m_date));
        versAry.add(java.lang.Integer.valueOf(0));
        int idx = 0;
        for (idx = org; idx < dst - 1; idx++)
        {
            AsGpsRmcLeaf rmc1 = (AsGpsRmcLeaf)m_RmcArray.get(idx);
            AsGpsRmcLeaf rmc2 = (AsGpsRmcLeaf)m_RmcArray.get(idx + 1);
            if (rmc1.m_date != rmc2.m_date)
            {
                dateAry.add(java.lang.Long.valueOf(rmc2.m_date));
                versAry.add(java.lang.Integer.valueOf(idx + 1 - org));
            }
        }
        try
        {
            idx = 0;
            // flip4 writes each header integer least significant byte first.
            bw.write(flip4(0x100));
            idx += 4;
            bw.write(flip4(0));
            idx += 4;
            bw.write(flip4(0));
            idx += 4;
            bw.write(flip4(16 * (dst - org) + 0x100));
            idx += 4;
            // Two blocks of eight '0' characters follow, then up to 13 characters of the device
            // address, then zeros up to byte 128.
            for (int i = 0; i < 8; i++)
            {
                bw.write((int)'0');
            }
            idx += 8;
            for (int i = 0; i < 8; i++)
            {
                bw.write((int)'0');
            }
            idx += 8;
            char[] strArray = mMacAddress.ToCharArray();
            for (int i = 0; i < strArray.Length; i++)
            {
                if (i > 12)
                {
                    break;
                }
                bw.write((int)strArray[i]);
                idx++;
            }
            for (int i = idx; i < 128; i++)
            {
                bw.write(0);
                idx++;
            }

            bw.write(flip4(0x100));
            idx += 4;
            // The length field is 0x100 + 16 × point count. It matches the header size: 128 bytes,
            // then 8, then 15 pairs of 8 bytes, which is 256.
            int len_0 = 0x100 + 16 * (dst - org);
            bw.write(flip4(len_0));
            idx += 4;
            int maxval = dateAry.size();
            int startval = 0;
            // Only the last 15 date changes fit. Each one is written with 20000000 added to the
            // date and with offset 0x100 + 16 × its point index, so a change at index 50 gives
            // 1056.
            if (maxval > 15)
            {
                startval = maxval - 15;
            }
            for (int i = startval; i < maxval; i++)
            {
                int date_iso = (int)((java.lang.Long)dateAry.get(i)).longValue() + 20000000;
                bw.write(flip4(date_iso));
                idx += 4;
                bw.write(flip4(0x100 + 16 * ((java.lang.Integer)versAry.get(i)).intValue()));
                idx += 4;
            }
            // Pads with zero pairs, so the table always has 15 entries.
            for (int i = maxval; i < 15; i++)
            {
                bw.writeInt(0);
                idx += 4;
                bw.writeInt(0);
                idx += 4;
            }
        }
        catch (Exception e)
        {
            // A header error is only printed, and the points are still written.
            java.lang.Throwable.instancehelper_printStackTrace(e);
        }
        for (idx = org; idx < dst; idx++)
        {
            ((AsGpsRmcLeaf)m_RmcArray.get(idx)).ToDp3BinaryByMemberVals(bw);
        }
    }

    /// <summary>
    /// ByteBuffer is big-endian by default, so reversing its four bytes gives little-endian: 0x100
    /// becomes 00 01 00 00.
    /// </summary>
    private byte[] flip4(int a)
    {
        byte[] bary = new byte[4];
        java.nio.ByteBuffer bbuf = java.nio.ByteBuffer.allocate(4);
        bbuf.putInt(a);
        bary[0] = (byte)bbuf.array()[3];
        bary[1] = (byte)bbuf.array()[2];
        bary[2] = (byte)bbuf.array()[1];
        bary[3] = (byte)bbuf.array()[0];
        return bary;
    }

    public virtual void setIsColor(bool isColor)
    {
        int intColorFlag = isColor ? 1 : 0;
        mIsColor = (intColorFlag == 1) ? true : false;
    }

    public virtual void setIsProgressiveEnable(bool flg, String timeStampFolderPath)
    {
        int retFlag = flg ? 1 : 0;
        mIsProgressiveEnable = (retFlag == 1) ? true : false;
        mTimeStampFolderPath = timeStampFolderPath;
        File topDir = new File(mTimeStampFolderPath);
        // The timestamp folder is created right away, so later reads and writes of the timestamp
        // file find it.
        topDir.mkdirs();
    }

    public static void copyTransfer(String srcPath, String dstPath)
    {
        // Copies the whole source file onto the destination, which FileOutputStream truncates
        // first. Both channels are closed on success or failure.
        java.nio.channels.FileChannel channelIn = new java.io.FileInputStream(srcPath).getChannel();
        java.nio.channels.FileChannel channelOut = new java.io.FileOutputStream(dstPath).getChannel();
        bool isSucceeded = false;
        try
        {
            channelIn.transferTo(0, channelIn.size(), channelOut);
            isSucceeded = true;
        }
        finally
        {
            if (!isSucceeded)
            {

                channelIn.close();
                channelOut.close();

            }
        }
        channelIn.close();
        channelOut.close();
    }

    /**
     * poiとjsファイルに対応するindex.htmlを書き込む
     * @param fw
     * @param poi
     * @param js
     */
    public virtual void toFileHtml(OutputStreamWriter fw, String poi, String js)
    {

        // Builds a fixed page that loads course.<poi>.js, <poi>.js and the given data script, and
        // calls onLoadFunction on load. The body only holds empty elements with ids for the
        // summary, track lines, graphs and lap table.
        String data = "";

        data = data + "<!DOCTYPE html> \n";
        data = data + "<html lang=\"jp\"> \n";
        data = data + "<head><meta charset=\"utf-8\"><title>LAP+Analyzer 3.0</title>\n";
        data = data + "<link rel=\"stylesheet\" href=\"report2.5.css\" type=\"text/css\" media=\"screen\" /> \n";
        data = data + "<style>\n";
        data = data + ".nobreak {\n";
        data = data + "    page-break-inside: avoid;\n";
        data = data + "}\n";
        data = data + "</style> \n";
        data = data + "\n";
        data = data + "<script src=\"raphael.js\"></script> \n";
        data = data + "<script type=\"text/javascript\" src=\"jquery.js\"></script>\n";
        data = data + "<script type=\"text/javascript\" src=\"printf.js\"></script>\n";
        data = data + "<script type=\"text/javascript\" src=\"dp3libs.js\" charset=\"utf-8\"></script>\n";
        data = data + "<script type=\"text/javascript\" src=\"course." + poi + ".js\"></script>\n";
        data = data + "<script type=\"text/javascript\" src=\"" + poi + ".js\"></script>\n";
        data = data + "<script type=\"text/javascript\" src=\"" + js + "\"></script>\n";
        data = data + "<script>\n";
        data = data + "\n";
        data = data + "window.onload = function () { onLoadFunction(); };\n";
        data = data + "\n";
        data = data + "        </script>\n";
        data = data + "    </head> \n";
        data = data + "    <body> \n";
        data = data + "        <div id=\"summary\" class=\"nobreak\"></div> \n";
        data = data + "        <div id=\"runlines\"></div> \n";
        data = data + "        <strong id=\"info\"></strong>\n";
        data = data + "        <div class=\"nobreak\"><font color=\"#fff\" size=1>.</font>";
        data = data + "<div id=\"spdgraph\" class=\"nobreak\"></div></div> \n";
        data = data + "        <div id=\"runtime\" class=\"nobreak\"></div> \n";
        data = data + "        <div id=\"gxgraph\" class=\"nobreak\"></div> \n";
        data = data + "        <div id=\"gygraph\" class=\"nobreak\"></div> \n";
        data = data + "        <div class=\"nobreak\"><h1></h1>\n";
        data = data + "\t\t<table id=\"laptime\" class=\"timelist\"></table></div>\n";
        data = data + "    </body> \n";
        data = data + "</html>\n";

        fw.write(data);
    }
}
}
