/*
 * Builds a PDF lap report from GPS samples. Text records of time, position, speed and two G values
 * are parsed into JsCoor objects. They go into a reference lap or an optional best-best lap,
 * whichever prepareRealBest or prepareBestBest chose last, while appendCompareResultHelper adds
 * other helpers whose reference laps are drawn alongside. doPdf opens an A4 document writing into
 * a memory buffer; drawGraph then adds titles, a rotated course figure with each lap's run line,
 * and four stacked graphs against distance (speed, time gap to the reference lap, longitudinal G,
 * lateral G) with section markers, then lap tables from LaptimeMgr. writeDocument closes the
 * document and copies the bytes to the caller's stream. A prepare method must run before
 * appendJsCoor, and laptimeMgr must be set on this and every compare helper before doPdf when
 * reference samples exist.
 */
using System;
using System.Text.RegularExpressions;

using com.lowagie.text;
using com.lowagie.text.pdf;
using java.util;

using static jp.mivalia.qualator.gpsutils.LaplaceAnalyzer;

namespace jp.mivalia.qualator.gpsutils 
{
    public class ResultHelper 
    {
        /// <summary>
        /// Colour-mode RGB for line index 0 (reference lap), 1, 2 and 3; setColorCb and
        /// setTextColorCb use grey 192 for any index from 4 up.
        /// </summary>
        public static int COLOR_1_R = 54;
        public static int COLOR_1_G = 96;
        public static int COLOR_1_B = 146;
        public static int COLOR_2_R = 118;
        public static int COLOR_2_G = 146;
        public static int COLOR_2_B = 60;
        public static int COLOR_3_R = 192;
        public static int COLOR_3_G = 0;
        public static int COLOR_3_B = 0;
        public static int COLOR_4_R = 95;
        public static int COLOR_4_G = 73;
        public static int COLOR_4_B = 122;

        /// <summary>
        /// Grey-scale counterparts used instead of the four colours above when mIsColor is false;
        /// index 0 is black and later indices get lighter.
        /// </summary>
        public static int COLOR_1_R_M = 0;
        public static int COLOR_1_G_M = 0;
        public static int COLOR_1_B_M = 0;
        public static int COLOR_2_R_M = 102;
        public static int COLOR_2_G_M = 102;
        public static int COLOR_2_B_M = 102;
        public static int COLOR_3_R_M = 170;
        public static int COLOR_3_G_M = 170;
        public static int COLOR_3_B_M = 170;
        public static int COLOR_4_R_M = 204;
        public static int COLOR_4_G_M = 204;
        public static int COLOR_4_B_M = 204;


        public const bool DebugEnabled = false;
        /// <summary>
        /// Keys for getFont and the fontMap cache: 1 selects the HeiseiKakuGo-W5 base font and 2
        /// HeiseiMin-W3; any other value makes getFont throw.
        /// </summary>
        public const int FONT_GOSICK = 1;
        public const int FONT_MINCHO = 2;

        /// <summary>
        /// Alignment codes passed straight to PDF cells; the values match the library's Element
        /// constants (left 0, center 1, right 2, middle 5).
        /// </summary>
        const int ALIGN_LEFT = 0;
        const int ALIGN_CENTER = 1;
        const int ALIGN_RIGHT = 2;
        const int ALIGN_MIDDLE = 5;

        /// <summary>
        /// One recorded sample of a lap. time, x, y, spd, gx and gy come from the input record;
        /// drawGraph fills len with the distance covered so far and, for every line but the first,
        /// runtime with the time gap to the reference lap at the same relative distance.
        /// </summary>
        public class JsCoor
        {
            public float time = 0;
            /// <summary>
            /// Integer position; drawGraph turns a step dx, dy into sqrt(0.01·(dx²+dy²)), one tenth
            /// of the grid distance, when building len.
            /// </summary>
            public int x = 0, y = 0;
            /// <summary>
            /// Recorded speed; drawGraph divides it by 3.6 wherever it needs a per-second value,
            /// and the speed graph is labelled km/h.
            /// </summary>
            public float spd = 0;
            public float len = 0;
            /// <summary>
            /// Longitudinal (gx) and lateral (gy) G; drawRunline also uses the sign of gx to choose
            /// between a straight and a zigzag run line.
            /// </summary>
            public float gx = 0, gy = 0;
            public float runtime;
            internal readonly ResultHelper Owner;

            #region	JsCoor

		    public JsCoor(ResultHelper rh)
		    {
                Owner = rh;
			    time = 0;
			    x = 0; y = 0;
			    spd = 0;
			    gx = 0; gy = 0;
		    }
            
            public JsCoor(ResultHelper rh, float time, int x, int y, float spd, float gx, float gy) 
		    {
                Owner = rh;
			    this.time = (float)time;
			    this.x = x;
			    this.y = y;
			    this.spd = (float)spd;
			    this.gx = (float)gx;
			    this.gy = (float)gy;
		    }
            
            /// <summary>
            /// Copies every value field, including the derived len and runtime, but the new sample
            /// belongs to rh.
            /// </summary>
            public JsCoor(ResultHelper rh, JsCoor jsCoor)
            {
                Owner = rh;
			    time = jsCoor.time;
			    x = jsCoor.x;
			    y = jsCoor.y;
			    spd = jsCoor.spd;
			    gx = jsCoor.gx;
			    gy = jsCoor.gy;
			    len = jsCoor.len;
			    runtime = jsCoor.runtime;
            }

            /// <summary>
            /// Parses one text record: all square brackets are removed and the rest is split on
            /// commas into time, x, y, spd, gx, gy; fields after the sixth are ignored. Example:
            /// "[12.5,1200,-340,96.4,0.3,-0.8]" gives time 12.5, x 1200, y -340, spd 96.4, gx 0.3,
            /// gy -0.8.
            /// </summary>
            public JsCoor(ResultHelper rh, string jsonNode) 
            {
                Owner = rh;
			    string sWork = jsonNode.Replace("[", "");
			    sWork = sWork.Replace("]", "");
                var regex = new Regex(",");
                string[] sp = regex.Split(sWork);
			    // With fewer than six fields the sample keeps all zeros but still exists, so
			    // appendJsCoor adds it anyway.
			    if (sp.Length < 6) return;
			    // Fields are parsed in order; a failure stops at that field, earlier values stay
			    // set, the rest remain 0 and the exception is dropped.
			    try
			    {
				    time = java.lang.Float.parseFloat(sp[0]);
				    x = java.lang.Integer.parseInt(sp[1]);
				    y = java.lang.Integer.parseInt(sp[2]);
				    spd = java.lang.Float.parseFloat(sp[3]);
				    gx = java.lang.Float.parseFloat(sp[4]);
				    gy = java.lang.Float.parseFloat(sp[5]);
			    }
			    catch (Exception)
			    {
			    }
            }

            #endregion	JsCoor
        }

        internal ArrayList jsCoorAryRealBest = null;
        /// <summary>
        /// Samples of the best-best lap, drawn as line index 1 when present.
        /// </summary>
        internal ArrayList jsCoorAryBestBest = null;
        /// <summary>
        /// Other helpers whose reference laps and lap tables follow this helper's own; the list
        /// holds the helper objects themselves.
        /// </summary>
        internal ArrayList compareResultHelperArray = null;
        /// <summary>
        /// Course key handed to CourseDef for the configuration, outline and section-line lookups
        /// of the course figure.
        /// </summary>
        internal string poi = "";
        internal LaptimeMgr laptimeMgr = null;

        /**
         * コンストラクタ
         */
        public ResultHelper()
        {
            // Starts with no samples, no tables, no writer and colour mode on; jsCoorAryWork stays
            // null until a prepare method runs.
            jsCoorAryWork = null;
            jsCoorAryRealBest = null;
            jsCoorAryBestBest = null;
            compareResultHelperArray = null;
            poi = "";
            laptimeMgr = null;
            _writer = null;
            mIsColor = true;
            _bf = null;
            fontMap = null;
        }

        /**
         * コピーコンストラクタ（名前だけ差し替え）
         */
        public ResultHelper(LaplaceAnalyzer la, ResultHelper rh, string name) : this()
        {
            // Sample lists are copied sample by sample, so len and runtime written by drawGraph
            // stay separate; compare helpers are shared by reference, so their samples are updated
            // by either helper.
            jsCoorAryRealBest = copyJsCoorAry(rh.jsCoorAryRealBest);
            jsCoorAryBestBest = copyJsCoorAry(rh.jsCoorAryBestBest);
            if (rh.compareResultHelperArray != null)
            {
                compareResultHelperArray = new ArrayList();
                for (int i = 0; i < rh.compareResultHelperArray.size(); i++)
                {
                    compareResultHelperArray.add(rh.compareResultHelperArray.get(i));
                }
            }
            poi = rh.poi;
            mIsColor = rh.mIsColor;
            // The LaptimeMgr is rebuilt through its (la, source) constructor, as in setLaptimeMgr;
            // a null source leaves laptimeMgr null.
            if (rh.laptimeMgr != null)
            {
                laptimeMgr = new LaptimeMgr(la, rh.laptimeMgr);
            }
            // Writer, buffer, font cache and jsCoorAryWork are not taken from rh and keep the
            // default constructor's values.
            this.name = name;
        }

        /// <summary>
        /// Returns null for null, otherwise a new list holding a new JsCoor owned by this helper
        /// for each element; every element must be a JsCoor.
        /// </summary>
        private ArrayList copyJsCoorAry(ArrayList src)
        {
            if (src == null) { return null; }
            ArrayList ret = new ArrayList();
            for (int i = 0; i < src.size(); i++)
            {
                ret.add(new JsCoor(this, (JsCoor)src.get(i)));
            }
            return ret;
        }

        public virtual void setIsColor(bool isColor) { this.mIsColor = isColor; }
        public virtual void setName(string name) { this.name = name; }

        public virtual void setPoi(string poi) { this.poi = poi; }

        /// <summary>
        /// Stores a LaptimeMgr built from la and mgr rather than mgr itself.
        /// </summary>
        public virtual void setLaptimeMgr(LaplaceAnalyzer la, LaptimeMgr mgr) { this.laptimeMgr = new LaptimeMgr(la, mgr); }

        /// <summary>
        /// Starts a fresh reference lap and points appendJsCoor at it; calling it again drops the
        /// samples gathered so far for that lap.
        /// </summary>
        public virtual void prepareRealBest() 
        {
            this.jsCoorAryRealBest = new ArrayList();
            this.jsCoorAryWork = this.jsCoorAryRealBest;
        }

        /// <summary>
        /// Same as prepareRealBest for the best-best list; appended samples go to whichever list
        /// was prepared last.
        /// </summary>
        public virtual void prepareBestBest() 
        {
            this.jsCoorAryBestBest = new ArrayList();
            this.jsCoorAryWork = this.jsCoorAryBestBest;
        }

        /// <summary>
        /// Creates the list on first use; the order of addition sets colour index and table order,
        /// and the same helper may be added twice.
        /// </summary>
        public virtual void appendCompareResultHelper(ResultHelper resultHelper) 
        {
            if (null == this.compareResultHelperArray)
            {
                this.compareResultHelperArray = new ArrayList();
            }

            this.compareResultHelperArray.add(resultHelper);
        }


        /// <summary>
        /// Runs three stages in order: getPdfWriter opens document and buffer, drawGraph adds all
        /// content, writeDocument closes it and copies the bytes to os.
        /// </summary>
        public virtual void doPdf(java.io.OutputStream os) 
        {
			try
			{
				// The whole PDF is built in memory and only copied to os when the document closes;
				// any exception is printed and leaves os untouched.
				Document document = getPdfWriter("checkout");

                // These calls load both base fonts into fontMap, so later getFont calls reuse
                // them.
                Font font32white = getFont(16, FONT_GOSICK, 0, 0, 0);
                Font font32black = getFont(16, FONT_MINCHO, 0, 0, 0);
                Font g10black = getFont(10, FONT_GOSICK, 0, 0, 0);
                Font font10black = getFont(10, FONT_MINCHO, 0, 0, 0);
                Font g8black = getFont(8, FONT_GOSICK, 0, 0, 0);
                Font font8black = getFont(8, FONT_MINCHO, 0, 0, 0);

				drawGraph(document);
				writeDocument(os, document);
			}
			catch (Exception e)
			{
				java.lang.Throwable.instancehelper_printStackTrace(e);
			}
        }

        /// <summary>
        /// Parses one record and appends it to the list chosen by the last prepareRealBest or
        /// prepareBestBest; unparsable records still add a zero sample.
        /// </summary>
        public virtual void appendJsCoor(string jsCoor)
        {
			JsCoor jsc = new JsCoor(this, jsCoor);
			jsCoorAryWork.add(jsc);
        }
        
        /// <summary>
        /// Alias of one of the two sample lists, set only by the prepare methods, never a list of
        /// its own.
        /// </summary>
        internal ArrayList jsCoorAryWork = null;

#region	private processes
        //下位

        //Documentの初期化
        Document getPdfWriter(string a) 
        {
            // A new buffer for each document; writeDocument copies it out after closing.
            _baos = new java.io.ByteArrayOutputStream();
            Document doc = null;
            // Margins are left, right, top, bottom in points: mm2pixel(15, 72) ≈ 42.5 pt at the
            // sides, mm2pixel(20, 72) ≈ 56.7 pt top and bottom.
            try 
            {
                // A4
                doc = new Document(PageSize.A4, 
                                mm2pixel(15, 72),
                                mm2pixel(15, 72),
                                mm2pixel(20, 72),
                                mm2pixel(20, 72)
                                );

                // The writer is bound to the document before open so every page lands in _baos;
                // drawGraph draws the graphs through this writer's direct content.
                _writer = PdfWriter.getInstance(doc, _baos);

                doc.addAuthor("mivalia entity to pdf converter v0.01");
                doc.addSubject(a);
                // Content can only be added after open; if anything here throws, the exception is
                // dropped and the returned document may be unopened, or null if its constructor
                // failed.
                doc.open();
            } 
            catch (Exception) 
            {
            }

            return doc;
        }

        /// <summary>
        /// Set by getPdfWriter and read by drawGraph for direct drawing, so getPdfWriter must run
        /// first.
        /// </summary>
        internal PdfWriter _writer;
        /// <summary>
        /// Base font picked by the latest getFont call, overwritten on every call.
        /// </summary>
        internal BaseFont _bf = null;

        internal bool mIsColor = true;

        /// <summary>
        /// Font type to BaseFont, so each base font is created once per helper; created on first
        /// getFont.
        /// </summary>
        internal System.Collections.Hashtable fontMap = null;

        /// <summary>
        /// Returns a new Font of the given size and RGB colour on the cached base font; throws
        /// DocumentException when fonttype is neither FONT_GOSICK nor FONT_MINCHO.
        /// </summary>
        Font getFont(int size, int fonttype, int r, int g, int b)
        {
            if (null == fontMap)
            {
                fontMap = new System.Collections.Hashtable();
            }

            _bf = null;
            // Keys are boxed ints and Hashtable compares them by value, so a repeated type finds
            // its cached entry.
            if (fontMap.Contains(fonttype))
            {
                _bf = (BaseFont)fontMap[fonttype];
            }
            else
            {
                switch (fonttype)
                {
                    case FONT_GOSICK:
                        _bf = BaseFont.createFont("HeiseiKakuGo-W5", "UniJIS-UCS2-H", false);
                        break;
                    case FONT_MINCHO:
                        _bf = BaseFont.createFont("HeiseiMin-W3", "UniJIS-UCS2-HW-H", false);
                        break;
                }

                if (null == _bf)
                {
                    throw new DocumentException();
                }

                fontMap.Add(fonttype, _bf);
            }

            // Each call yields a separate Font object, so setting its colour leaves other fonts on
            // the same base unchanged.
            Font retFont = new Font(_bf, size);
            retFont.setColor(r, g, b);
            return retFont;
        }

        internal string name = null;
        internal java.io.ByteArrayOutputStream _baos;

        /// <summary>
        /// Lays out the report on the open document: titles, course figure, four graphs drawn
        /// directly on the page, then a spacer and the lap tables in the text flow. hOfsC carries
        /// the current y, in points from the page bottom, downward from graph to graph.
        /// </summary>
        void drawGraph(Document doc) 
        {
            Font font32white = getFont(16, FONT_GOSICK, 0, 0, 0);
            Font font32black = getFont(16, FONT_MINCHO, 0, 0, 0);
            Font g10black = getFont(10, FONT_GOSICK, 0, 0, 0);
            Font font10black = getFont(10, FONT_MINCHO, 0, 0, 0);
            Font g8black = getFont(8, FONT_GOSICK, 0, 0, 0);
            Font font8black = getFont(8, FONT_MINCHO, 0, 0, 0);

            // Without reference samples nothing is added and the document later closes empty.
            if (null == jsCoorAryRealBest) // データがない場合
            {
                return;
            }

            ArrayList bestTimeArray = new ArrayList();
            ArrayList chunkHeaderArray = new ArrayList();
            ArrayList chunkArray = new ArrayList();


            // Tables come first because they fill bestTimeArray: prepareLapTimeTable adds the lap
            // time flagged "1", prepareBestBestTable then adds the best-best lap time; indices 0
            // and 1 below rely on the first adding exactly one value.
            PdfPTable pTable = prepareLapTimeTable(g10black, bestTimeArray);
            chunkHeaderArray.add(pTable);

            PdfPTable pTable2 = prepareBestBestTable(g10black, bestTimeArray);
            chunkHeaderArray.add(pTable2);
            

            // Spacer placed between consecutive title chunks.
            Chunk sp = new Chunk("   ", g10black);
            Chunk chkTitle = new Chunk(name + " " + secToLaptime((string)bestTimeArray.get(0)), g10black);
            if (mIsColor)
            {
                chkTitle.setUnderline(new com.lowagie.text.awt.Color(COLOR_1_R, COLOR_1_G, COLOR_1_B), 1.5f, 0f, (float)-3, 0f, 0);
            }
            else
            {
                chkTitle.setUnderline(new com.lowagie.text.awt.Color(COLOR_1_R_M, COLOR_1_G_M, COLOR_1_B_M), 1.5f, 0f, (float)-3, 0f, 0);
            }
            chunkArray.add(chkTitle);
            Chunk chkTitle2 = new Chunk("BEST-BEST " + secToLaptime((string)bestTimeArray.get(1)), g10black);
            if (mIsColor)
            {
                chkTitle2.setUnderline(new com.lowagie.text.awt.Color(COLOR_2_R, COLOR_2_G, COLOR_2_B), 1.5f, 0f, (float)-3, 0f, 0);
            }
            else
            {
                chkTitle2.setUnderline(new com.lowagie.text.awt.Color(COLOR_2_R_M, COLOR_2_G_M, COLOR_2_B_M), 1.5f, 0f, (float)-3, 0f, 0);
            }
            chunkArray.add(chkTitle2);
            doc.add(chkTitle);
            doc.add(sp);
            doc.add(chkTitle2);

            // Lines in drawing order: reference lap, best-best if present, then each compare
            // helper's reference lap; this index is the colour index for setColorCb and
            // setTextColorCb in the graphs.
            ArrayList jsCoorWork = new ArrayList();
            if (jsCoorAryRealBest != null)
            {
            	jsCoorWork.add(jsCoorAryRealBest);
            }
            if (jsCoorAryBestBest != null)
            {
                jsCoorWork.add(jsCoorAryBestBest);
            }
            if (compareResultHelperArray != null)
            {
                for (int i1 = 0; i1 < compareResultHelperArray.size(); i1++)
                {
                    // Every compare helper gets a table and a title even without samples, so
                    // chunkArray and chunkHeaderArray stay paired index by index while jsCoorWork
                    // may hold fewer lines.
                    ResultHelper resultHelper2 = (ResultHelper)compareResultHelperArray.get(i1);
                    if (resultHelper2.jsCoorAryRealBest != null)
                    {
                        jsCoorWork.add(resultHelper2.jsCoorAryRealBest);
                    }

                    // A fresh list per helper, so index 0 is that helper's own flagged lap time.
                    ArrayList bestTimeArray3 = new ArrayList();
                    PdfPTable pTable3 = resultHelper2.prepareLapTimeTable(g10black, bestTimeArray3);
                    chunkHeaderArray.add(pTable3);
                    Chunk chkTitle3 = new Chunk(resultHelper2.name + " " + secToLaptime((string)bestTimeArray3.get(0)), g10black);
                    if (mIsColor)
                    {
                        // Underline colours follow i1 plus two, the same mapping drawCourceFigSub
                        // uses for compare run lines; from the third compare helper on it is grey
                        // 128.
                        switch (i1)
                        {
                        case 0:
                            chkTitle3.setUnderline(new com.lowagie.text.awt.Color(COLOR_3_R, COLOR_3_G, COLOR_3_B), 1.5f, 0f, (float)-3, 0f, 0);
                            break;
                        case 1:
                            chkTitle3.setUnderline(new com.lowagie.text.awt.Color(COLOR_4_R, COLOR_4_G, COLOR_4_B), 1.5f, 0f, (float)-3, 0f, 0);
                            break;
                        default:
                            chkTitle3.setUnderline(new com.lowagie.text.awt.Color(128, 128, 128), 1.5f, 0f, (float)-3, 0f, 0);
                            break;
                        }
                    }
                    else
                    {
                        switch (i1)
                        {
                        case 0:
                            chkTitle3.setUnderline(new com.lowagie.text.awt.Color(COLOR_3_R_M, COLOR_3_G_M, COLOR_3_B_M), 1.5f, 0f, (float)-3, 0f, 0);
                            break;
                        case 1:
                            chkTitle3.setUnderline(new com.lowagie.text.awt.Color(COLOR_4_R_M, COLOR_4_G_M, COLOR_4_B_M), 1.5f, 0f, (float)-3, 0f, 0);
                            break;
                        default:
                            chkTitle3.setUnderline(new com.lowagie.text.awt.Color(128, 128, 128), 1.5f, 0f, (float)-3, 0f, 0);
                            break;
                        }
                    }



                    chunkArray.add(chkTitle3);
                    doc.add(sp);
                    doc.add(chkTitle3);
                }
            }

            // drawCourceFig returns the y just below the course figure, where the first graph
            // starts.
            PdfContentByte cb = _writer.getDirectContent();
            float hOfsC = drawCourceFig(doc, cb);

            // grid for speed
            float step = 10.0f;
            // Speed range over all lines, later turned into the speed grid.
            float hMax = 0;
            float hMin = 999999;

            // Start values sit at the far ends (max -10, min 10), so any sample within ±10
            // replaces them.
            float _gxMax = -10;
            float _gxMin = 10;
            float _gyMax = -10;
            float _gyMin = 10;

            // Distances along the reference lap at each section boundary; drawGraphGrid draws them
            // as vertical markers and the speed loop groups its min/max labels by them.
            ArrayList pecLenForGrpahArray = new ArrayList();


            // Fills len for every sample of every line with the distance covered since that line's
            // first sample, which gets 0; each line needs at least one sample since get(0) is
            // read.
            for (int i1 = 0; i1 < jsCoorWork.size(); i1++)
            {

                float len = 0;
                ArrayList joary = (ArrayList)jsCoorWork.get(i1);
                JsCoor jjjj = (JsCoor)joary.get(0);
                for (int ii = 0; ii < joary.size(); ii++) 
                {
                    JsCoor jj2 = (JsCoor)joary.get(ii);

                    // Step length as one tenth of grid distance. Example: dx 30, dy 40 give
                    // sqrt(0.01·2500) = 5.
                    float lenWork = (float)Math.Sqrt(0.01 * (jj2.x - jjjj.x) * (jj2.x - jjjj.x) + 0.01 * (jj2.y - jjjj.y) * (jj2.y - jjjj.y));
                    if (jj2.time != jjjj.time)
                    {
                        // Speed implied by the step as a percentage of the recorded speed.
                        // Example: step 5 over 0.2 s gives 3.6·5/0.2 = 90; with spd 90 the ratio
                        // is 100 and the step counts.
                        float spdWork = (float)(100f * ((float)(3.6f * lenWork) / (jj2.time - jjjj.time)) / jj2.spd);
                        // Steps whose implied speed is outside 10 %–500 % of the recorded one add
                        // no distance; a zero recorded speed gives Infinity or NaN, which fails
                        // the test as well.
                        if (spdWork > 10 && spdWork < 500)
                        {
                            len += lenWork;
                        }
                    }

                    jj2.len = len;
                    if (jj2.spd > hMax) { hMax = jj2.spd; }
                    if (jj2.spd < hMin) { hMin = jj2.spd; }

                    if (jj2.gx > _gxMax) { _gxMax = jj2.gx; }
                    if (jj2.gx < _gxMin) { _gxMin = jj2.gx; }

                    if (jj2.gy > _gyMax) { _gyMax = jj2.gy; }
                    if (jj2.gy < _gyMin) { _gyMin = jj2.gy; }

                    jjjj = jj2;
                }
            }

            // Section times of the real-best lap; diff_sec is their running sum, the time the
            // current section ends. The list must not be empty.
            ArrayList diffTimeList = this.laptimeMgr.getRealBest().mDiffArray;
            int indexDiffTime = 0;
            double diff_sec = ((DiffTime)diffTimeList.get(indexDiffTime)).getDiffTimeSec();
            // Sample times are compared with that running sum directly, so both count from the
            // same start. At most one boundary is handled per sample, and when the index runs past
            // the list the loop stops, so the final section's end gets no marker.
            for (int ji = 0; ji < jsCoorAryRealBest.size(); ji++)
            {
                if (diff_sec < ((JsCoor)jsCoorAryRealBest.get(ji)).time)
                {

                    indexDiffTime += 1;
                    if (diffTimeList.size() <= indexDiffTime)
                    {
                        break;
                    }

                    JsCoor jj = (JsCoor)jsCoorAryRealBest.get(ji);
                    JsCoor jjjj = jj;
                    if (ji > 0)
                    {
                        jjjj = (JsCoor)jsCoorAryRealBest.get(ji - 1);
                    }

                    // Time from the previous sample to the boundary.
                    float diff_x = (float)(diff_sec - jjjj.time);
                    // Distance at the boundary assuming constant acceleration between the two
                    // samples: len + v·t + ½·a·t², v = spd/3.6, a = Δspd·0.2777778/Δtime. Example:
                    // len 100, speeds 36 and 54 one second apart (a = 5), t = 0.4 give 100 + 4 +
                    // 0.4 = 104.4.
                    float pec_len = (float)jjjj.len + ((float)(jjjj.spd / (float)3.6) * diff_x) + ((float)((float)((float)((float)((float)0.5 * (jj.spd - jjjj.spd)) * (float)0.2777778) * (float)((float)1 / (jj.time - jjjj.time))) * diff_x) * diff_x);

                    pecLenForGrpahArray.add(java.lang.Float.valueOf(pec_len));
                    // Moves the boundary on by the next section's time.
                    diff_sec += ((DiffTime)diffTimeList.get(indexDiffTime)).getDiffTimeSec();
                }
            }
            float drawSpaceY = 10;
            
            // Left and right plot margins in points: graphs run from x 80 to page width minus 40.
            float _fStepL = 80;
            float _fStepR = 40;
            float _fStepForSpd = 10;

            float _maxGridForSpeed = hMax;
            float _minGridForSpeed = hMin;

            // Speed grid rounded to 10, max up and min down, then widened by 10 per line on each
            // side to leave one label row per line. Example: speeds 42.7–143.2 with 3 lines give
            // 10–180.
            float _maxGridForSpeedGrid = ((int)(_maxGridForSpeed / _fStepForSpd)) * _fStepForSpd + _fStepForSpd;
            float _minGridForSpeedGrid = ((int)(_minGridForSpeed / _fStepForSpd)) * _fStepForSpd;

			_maxGridForSpeedGrid += (step)*jsCoorWork.size();
			_minGridForSpeedGrid -= (step)*jsCoorWork.size();
			// 2 points per km/h on the page.
			float hgain_General = 2;
            float orgx = _fStepL;
			float dstx = doc.getPageSize().getWidth() - _fStepR;
			
			
			// Returns the y of the graph's bottom edge, possibly on a new page.
			hOfsC = drawGraphGrid(doc, hOfsC, cb, pecLenForGrpahArray, step , _maxGridForSpeedGrid , _minGridForSpeedGrid , hgain_General , orgx , dstx , "Speed [km/h]");


            cb.setLineWidth(1f);
            BaseFont bf = null;
            try
            {
                // Helvetica for the numeric labels; if creation fails bf stays null and only a
                // stack trace is printed.
                bf = BaseFont.createFont("Helvetica", "Cp1252", false);
            }

            catch (DocumentException e)
            {
                e.printStackTrace();
            }
            catch (java.io.IOException e)
            {
                e.printStackTrace();
            }

            // Draws each line's speed curve and, per section, its min and max speed as text in the
            // line's colour.
            for (int i = 0; i < jsCoorWork.size(); i++)
            {
                ArrayList joary = (ArrayList)jsCoorWork.get(i);

                setColorCb(cb, i);
                JsCoor jjjj = (JsCoor)joary.get(0);
                JsCoor jj = jjjj;

                // x is scaled by each line's own total distance, so lines of different length
                // start and end at the same edges.
                float maxlen = ((JsCoor)joary.get(joary.size() - 1)).len;

                float gX = (dstx - orgx) * jjjj.len / maxlen;

                cb.moveTo(gX + orgx, (jjjj.spd - _minGridForSpeedGrid) * hgain_General + hOfsC);
                int iStep = 0;
                // Min starts at the overall max and max at the overall min, so the first sample of
                // a section replaces both.
                float fMinSpeed = hMax;
                float fMaxSpeed = hMin;

                float beforeOutMaxLen = 0;
                for (int ii = 1; ii < joary.size(); ii++)
                {
                    JsCoor jj2 = (JsCoor)joary.get(ii);
                    jj = jj2;

                    // Distance of the next section boundary; past the last one it is the whole
                    // line length, which no sample exceeds.
                    float fOutArea = maxlen;
                    

                    if (iStep < pecLenForGrpahArray.size())
                    {
                        fOutArea = ((java.lang.Float)pecLenForGrpahArray.get(iStep)).floatValue();
                    }
                    // Crossing a boundary prints the finished section's min and max at its
                    // horizontal middle: min in row i above the grid bottom, max in row i below
                    // the grid top, in the rows the grid widening reserved. The crossing sample
                    // then starts the next section.
                    if ((jj.len > fOutArea) && (iStep < pecLenForGrpahArray.size())) 
                    {
                        cb.beginText();
                        setTextColorCb(cb, i);
                        cb.setFontAndSize(bf, 8);
                        cb.showTextAligned(1, java.lang.String.format("%.1f", new object[] { java.lang.Float.valueOf(fMinSpeed + 0.005f) }), orgx + ((dstx - orgx) * (float)((0.5 * (fOutArea - beforeOutMaxLen)) + beforeOutMaxLen)) / maxlen, ((float)(((step * i + _minGridForSpeedGrid) + 1) - _minGridForSpeedGrid) * hgain_General) + hOfsC, 0);
                        cb.showTextAligned(1, java.lang.String.format("%.1f", new object[] { java.lang.Float.valueOf(fMaxSpeed + 0.005f) }), orgx + ((dstx - orgx) * (float)((0.5 * (fOutArea - beforeOutMaxLen)) + beforeOutMaxLen)) / maxlen, ((float)((((step * (-1 * (i + 1))) + _maxGridForSpeedGrid) + 1) - _minGridForSpeedGrid) * hgain_General) + hOfsC, 0);
                        cb.endText();

                        fMinSpeed = jj.spd;
                        fMaxSpeed = jj.spd;
                        beforeOutMaxLen = fOutArea;
                        iStep++;
                    }
                    else
                    {
                        if (jj.spd < fMinSpeed) { fMinSpeed = jj.spd; }
                        if (jj.spd > fMaxSpeed) { fMaxSpeed = jj.spd; }
                    }

                    gX = (dstx - orgx) * jj.len / maxlen;
                    cb.lineTo(gX + orgx, (jj.spd - _minGridForSpeedGrid) * hgain_General + hOfsC);
                }

                // Labels for the last section, which ends at the line's final distance.
                float fOutAreaW = ((JsCoor)joary.get(joary.size() - 1)).len;
                cb.beginText();
                setTextColorCb(cb, i);
                cb.setFontAndSize(bf, 8);
                cb.showTextAligned(1, java.lang.String.format("%.1f", new object[] { java.lang.Float.valueOf(fMinSpeed + 0.005f) }), orgx + ((dstx - orgx) * (float)((0.5 * (fOutAreaW - beforeOutMaxLen)) + beforeOutMaxLen)) / maxlen, ((float)(((step * i + _minGridForSpeedGrid) + 1) - _minGridForSpeedGrid) * hgain_General) + hOfsC, 0);
                cb.showTextAligned(1, java.lang.String.format("%.1f", new object[] { java.lang.Float.valueOf(fMaxSpeed + 0.005f) }), orgx + ((dstx - orgx) * (float)((0.5 * (fOutAreaW - beforeOutMaxLen)) + beforeOutMaxLen)) / maxlen, ((float)((((step * (-1 * (i + 1))) + _maxGridForSpeedGrid) + 1) - _minGridForSpeedGrid) * hgain_General) + hOfsC, 0);
                cb.endText();
                cb.stroke();
            }

            // Fill returns to black after the per-line text colours, so later text on the direct
            // content is not left in the last line's colour.
            cb.setRGBColorFill(0, 0, 0);

            // The range starts at 0, the reference line's runtime, so it also holds when the
            // reference is the only line.
            float _maxGridForRuntime = 0;
            float _minGridForRuntime = 0;

            ArrayList refAry = (ArrayList)jsCoorWork.get(0);
			JsCoor refLast = (JsCoor)refAry.get(refAry.size() - 1);
			float refMaxLen = refLast.len;

            for (int i = 1; i < jsCoorWork.size(); i++)
            {

                ArrayList joary = (ArrayList)jsCoorWork.get(i);
                JsCoor jjjj = (JsCoor)joary.get(joary.size() - 1);
                // jz is not reset between samples, so the search assumes len never decreases along
                // the line and resumes where the previous sample stopped.
                int jz = 1;
                for (int ji = 0; ji < joary.size(); ji++)
                {
                    JsCoor jj = (JsCoor)joary.get(ji);
                    // Relative distance, 0 at the line's start and 1 at its end.
                    float fwork = (float)(jj.len / jjjj.len);
                    int found = 0;
                    // Finds the first reference sample beyond that fraction; the reference segment
                    // tmp1–tmp2 then contains the point.
                    for (; jz < (refAry.size() - 1); jz++)
                    {
                        float j1w = (float)(((JsCoor)refAry.get(jz)).len / refMaxLen);
                        if (j1w > fwork)
                        {
                            found = 1;
                            JsCoor tmp1 = (JsCoor)refAry.get(jz - 1);
                            JsCoor tmp2 = (JsCoor)refAry.get(jz);
                            // Negative distance from tmp1 to the target point, in the reference
                            // lap's len units.
                            float diddd = tmp1.len - fwork * refMaxLen;
                            float spd_new = tmp2.spd / 3.6f;
                            // Acceleration over the segment; the added 0.0001 s keeps the divisor
                            // non-zero when two reference samples share a time.
                            float accl = (float)((tmp2.spd - tmp1.spd) * 0.2777778f) * (float)((float)1 / (float)(tmp2.time - tmp1.time + 0.0001f));

                            // Solves ½·a·t² + v·t = −diddd for t with v from tmp2's speed.
                            // Example: v 10, a 5, target 4 ahead: sqrt(100 + 40) = 11.83, t =
                            // 1.83/5 ≈ 0.37.
                            float runtime = (float)(Math.Sqrt(spd_new * spd_new - 2 * accl * diddd));
                            float runtime2 = (float)((runtime - spd_new) / (accl));
                            // With zero acceleration the quadratic form divides by zero, so
                            // distance over speed is used: 4 at 10 gives 0.4.
                            if (accl == 0)
                            {
                                runtime2 = (float)((float)(-1 * diddd) / spd_new);
                            }

                            // Positive when this line reaches the point before the reference lap.
                            // Example: reference 10 + 0.4 = 10.4 s, sample time 10.1 s gives 0.3.
                            jj.runtime = (tmp1.time + runtime2) - jj.time;

                            if (jj.runtime > _maxGridForRuntime) { _maxGridForRuntime = jj.runtime; }
                            if (jj.runtime < _minGridForRuntime) { _minGridForRuntime = jj.runtime; }

                            break;
                        }
                    }
                    // No reference segment matched (the fraction lies past the reference's
                    // second-to-last sample): the previous sample's value is repeated.
                    if (found == 0)
                    {
                        jj.runtime = ((JsCoor)joary.get(ji - 1)).runtime;
                    }
                }
            }
            
            // 10-point gap between graphs.
            hOfsC -= drawSpaceY;
            _minGridForSpeedGrid = _minGridForRuntime;
            _maxGridForSpeedGrid = _maxGridForRuntime;

            // About ten grid steps across the runtime range; when every runtime is 0, as with only
            // the reference line, the range is zero and step becomes 1.
            step = (float)((_maxGridForSpeedGrid - _minGridForSpeedGrid) / 10);
            if (step <= 0) { step = 1; }

            // Rounded outward with one extra step. Example: runtimes −1 to 4 give step 0.5 and a
            // grid from −1.5 to 4.5.
            _maxGridForSpeedGrid = ((int)(_maxGridForSpeedGrid / step)) * step + step;
            _minGridForSpeedGrid = ((int)(_minGridForSpeedGrid / step)) * step - step;
            // 15/step points per second, so one grid step is 15 pt and the graph about 12 steps
            // high whatever the range; step 0.5 gives 30 pt per second.
            float _fStepForRuntime = 150f * (0.1f / step);
            orgx = _fStepL;
			dstx = doc.getPageSize().getWidth() - _fStepR;
			
			hOfsC = drawGraphGrid(doc, hOfsC, cb, pecLenForGrpahArray, step , _maxGridForSpeedGrid , _minGridForSpeedGrid , _fStepForRuntime , orgx , dstx , "Runtime [sec]");

            cb.setLineWidth(1f);
            // Runtime curves, with x scaled per line as in the speed graph.
            for (int i = 0; i < jsCoorWork.size(); i++)
            {

                ArrayList joary = (ArrayList)jsCoorWork.get(i);
                setColorCb(cb, i);
                JsCoor jjjj = (JsCoor)joary.get(0);
                JsCoor jj = jjjj;

                float maxlen = ((JsCoor)joary.get(joary.size() - 1)).len;
                float gX = (dstx - orgx) * jjjj.len / maxlen;

                cb.moveTo(gX + orgx, (jjjj.runtime - _minGridForSpeedGrid) * _fStepForRuntime + hOfsC);
                for (int ii = 1; ii < joary.size(); ii++)
                {

                    JsCoor jj2 = (JsCoor)joary.get(ii);
                    jj = jj2;
                    gX = (dstx - orgx) * jj.len / maxlen;
                    cb.lineTo(gX + orgx, (jj.runtime - _minGridForSpeedGrid) * _fStepForRuntime + hOfsC);
                }

                cb.stroke();

            }

            // Longitudinal G graph: fixed 0.5 steps rounded outward with an extra step, 100 points
            // per G. Example: gx −1.2 to 0.9 gives a grid from −1.5 to 1.0.
            hOfsC -= drawSpaceY;
            step = (float)0.5;
            _maxGridForSpeedGrid = _gxMax;
            _minGridForSpeedGrid = _gxMin;

            _maxGridForSpeedGrid = (int)(_maxGridForSpeedGrid / step) * step + step;
            _minGridForSpeedGrid = (int)(_minGridForSpeedGrid / step) * step - step;
            
            _fStepForSpd = 100;
            orgx = _fStepL;
			dstx = doc.getPageSize().getWidth() - _fStepR;
			
			hOfsC = drawGraphGrid(doc, hOfsC, cb, pecLenForGrpahArray, step , _maxGridForSpeedGrid , _minGridForSpeedGrid , _fStepForSpd , orgx , dstx , "Lon.[G]");

			cb.setLineWidth(1f);
			for (int i = 0; i < jsCoorWork.size(); i++)
			{

                ArrayList joary = (ArrayList)jsCoorWork.get(i);
                setColorCb(cb, i);
                JsCoor jjjj = (JsCoor)joary.get(0);
                JsCoor jj = jjjj;
                float maxlen = ((JsCoor)joary.get(joary.size() - 1)).len;
                float gX = (dstx - orgx) * jjjj.len / maxlen;

                cb.moveTo(gX + orgx, (jjjj.gx - _minGridForSpeedGrid) * _fStepForSpd + hOfsC);
                for (int ii = 1; ii < joary.size(); ii++)
                {

                    JsCoor jj2 = (JsCoor)joary.get(ii);
                    jj = jj2;
                    gX = (dstx - orgx) * jj.len / maxlen;
                    cb.lineTo(gX + orgx, (jj.gx - _minGridForSpeedGrid) * _fStepForSpd + hOfsC);
                }

                cb.stroke();

            }

            // Lateral G graph, built the same way at 50 points per G.
            hOfsC -= drawSpaceY;
            step = (float)0.5;
            _maxGridForSpeedGrid = _gyMax;
            _minGridForSpeedGrid = _gyMin;

            _maxGridForSpeedGrid = ((int)(_maxGridForSpeedGrid / step)) * step + step;
            _minGridForSpeedGrid = ((int)(_minGridForSpeedGrid / step)) * step - step;

            _fStepForSpd = 50;
            orgx = _fStepL;
			dstx = doc.getPageSize().getWidth() - _fStepR;
			
			hOfsC = drawGraphGrid(doc, hOfsC, cb, pecLenForGrpahArray, step , _maxGridForSpeedGrid , _minGridForSpeedGrid , _fStepForSpd , orgx , dstx , "Lat.[G]");

			cb.setLineWidth(1f);
			for (int i = 0; i < jsCoorWork.size(); i++)
			{

                ArrayList joary = (ArrayList)jsCoorWork.get(i);
                setColorCb(cb, i);
                JsCoor jjjj = (JsCoor)joary.get(0);
                JsCoor jj = jjjj;
                float maxlen = ((JsCoor)joary.get(joary.size() - 1)).len;
                float gX = (dstx - orgx) * jjjj.len / maxlen;

                cb.moveTo(gX + orgx, (jjjj.gy - _minGridForSpeedGrid) * _fStepForSpd + hOfsC);
                for (int ii = 1; ii < joary.size(); ii++)
                {

                    JsCoor jj2 = (JsCoor)joary.get(ii);
                    jj = jj2;
                    gX = (dstx - orgx) * jj.len / maxlen;
                    cb.lineTo(gX + orgx, (jj.gy - _minGridForSpeedGrid) * _fStepForSpd + hOfsC);
                }

                cb.stroke();

            }


			// Graphs drawn on the direct content do not move the text flow; a borderless cell of
			// height tableheight pushes the following titles and tables down to about the bottom
			// of the last graph.
			try {
					Paragraph paragraph = new Paragraph(" ", g10black);

					float tableheight = doc.getPageSize().getHeight() - hOfsC - 10f - doc.topMargin();
					
					PdfPCell row1cell = getCell(" ", g10black);
					row1cell.setFixedHeight(tableheight);
					row1cell.setBorderWidth(0f);
					PdfPTable table = new PdfPTable(1);
					table.addCell(row1cell);
					doc.add(table);
					
					doc.add(paragraph);

					// Each title is written just above its table: reference lap, best-best, then
					// compare helpers in order, each table followed by 5 pt.
					for (int j = 0; j < chunkHeaderArray.size(); j++)
					{
                        PdfPTable pTable2_1 = (PdfPTable)chunkHeaderArray.get(j);
						Chunk chk = (Chunk)chunkArray.get(j);
						doc.add(chk);
						
						pTable2_1.setSpacingAfter(5f);
						doc.add(pTable2_1);
					}
				}
				catch (DocumentException) {

				}

        }

        /// <summary>
        /// Closing finishes the PDF in _baos; only then are the whole bytes written to os, which is
        /// neither flushed nor closed here. A write failure is dropped.
        /// </summary>
        void writeDocument(java.io.OutputStream os, Document document) 
        {
            document.close();

            try 
            {
                os.write(_baos.toByteArray());
            }
            catch (java.io.IOException) 
            {
            }
        }

        /// <summary>
        /// Builds a lap table from toArrayStringLaptimeInfo: one row per lap, each cell a
        /// "value,flag" string. Column count is the first row's size: clock time, lap time, then
        /// numbered sections, so 5 cells give headers Clock time, Lap time, SCT.1 to SCT.3.
        /// </summary>
        protected internal virtual PdfPTable prepareLapTimeTable(Font g10black, ArrayList bestTimeArray) 
        {
			PdfPTable mTablePrev = new PdfPTable(((ArrayList)this.laptimeMgr.toArrayStringLaptimeInfo().get(0)).size());
			mTablePrev.setWidthPercentage(100);
			mTablePrev.setHorizontalAlignment(ALIGN_CENTER);
			mTablePrev.setHeaderRows(1);
			
			mTablePrev.addCell(getCell("Clock time", g10black, ALIGN_CENTER, ALIGN_MIDDLE));
			mTablePrev.addCell(getCell("Lap time", g10black, ALIGN_CENTER, ALIGN_MIDDLE));
			for (int i = 2; i < ((ArrayList)this.laptimeMgr.toArrayStringLaptimeInfo().get(0)).size(); i++) {
				mTablePrev.addCell(getCell("SCT." + (i - 1) , g10black, ALIGN_CENTER, ALIGN_MIDDLE));
			}
			
			// Cells fill the table left to right, so every row needs as many cells as the first or
			// rows slip out of step.
			for (int i = 0; i < this.laptimeMgr.toArrayStringLaptimeInfo().size(); i++)
			{

                ArrayList joary = (ArrayList)this.laptimeMgr.toArrayStringLaptimeInfo().get(i);
                string[] columns = ((string)joary.get(1)).Split(',');

				for (int j = 0; j < joary.size(); j++)
				{
                    // Only the part before the comma is shown; the part after is a rank flag read
                    // for every column but the first, so those cells need a comma.
                    columns = ((string)joary.get(j)).Split(',');
					
					Boolean setCell = false;
					Phrase phrase = new Phrase(secToLaptime(columns[0]), g10black);
					
					PdfPCell cell = getCell(phrase, ALIGN_RIGHT, ALIGN_MIDDLE);
					// The clock-time column and values containing "-" (shown as "-") are centred;
					// others stay right-aligned.
					if (j == 0) {
						cell.setHorizontalAlignment(ALIGN_CENTER);
					}
					
					string tmp = columns[0];
					if(tmp.Contains("-")) {
						cell.setHorizontalAlignment(ALIGN_CENTER);
					}
					
					if (j > 0)
					{
						
						// Flags 1, 2 and 3 shade from the strongest to the lightest red, or grey
						// without colour; only one flag can match, so each cell is added once.
						if (string.CompareOrdinal(columns[1], "1") == 0)
						{
							if (mIsColor)
							{
                                cell.setBackgroundColor(new com.lowagie.text.awt.Color(255, 128, 128));
							}
							else
							{
                                cell.setBackgroundColor(new com.lowagie.text.awt.Color(160, 160, 160));
							}
							mTablePrev.addCell(cell);
							setCell = true;
							if (j == 1)
							{
								// The lap-time cell flagged 1 is the lap shown in this helper's
								// title.
								bestTimeArray.add(columns[0]);
							}
						}
						if (string.CompareOrdinal(columns[1], "2") == 0)
						{
							if (mIsColor)
							{
                                cell.setBackgroundColor(new com.lowagie.text.awt.Color(255, 160, 160));
							}
							else
							{
                                cell.setBackgroundColor(new com.lowagie.text.awt.Color(204, 204, 204));
							}
							mTablePrev.addCell(cell);
							setCell = true;
						}
						if (string.CompareOrdinal(columns[1], "3") == 0)
						{
							if (mIsColor)
							{
                                cell.setBackgroundColor(new com.lowagie.text.awt.Color(255, 204, 204));
							}
							else
							{
                                cell.setBackgroundColor(new com.lowagie.text.awt.Color(230, 230, 230));
							}
							mTablePrev.addCell(cell);
							setCell = true;
						}
					}
					
					// Unflagged cells and the first column are added here.
					if (setCell == false)
					{
						mTablePrev.addCell(cell);
					}
				}
			}
            
            return mTablePrev;
        }
                
        /// <summary>
        /// Same header as prepareLapTimeTable, then one row from toArrayStringBestBestTimeInfo,
        /// whose entries are plain values without flags; entry 1, the lap time, goes into
        /// bestTimeArray for the best-best title.
        /// </summary>
        protected internal virtual PdfPTable prepareBestBestTable(Font g10black, ArrayList bestTimeArray) 
        {
			PdfPTable mTablePrev = new PdfPTable(((ArrayList)this.laptimeMgr.toArrayStringLaptimeInfo().get(0)).size());
			mTablePrev.setWidthPercentage(100);
			mTablePrev.setHorizontalAlignment(ALIGN_CENTER);
			mTablePrev.setHeaderRows(1);
			
			mTablePrev.addCell(getCell("Clock time", g10black, ALIGN_CENTER, ALIGN_MIDDLE));
			mTablePrev.addCell(getCell("Lap time", g10black, ALIGN_CENTER, ALIGN_MIDDLE));

            // Column count still comes from the lap table's first row, so the best-best row needs
            // that length to fill a row.
            int j = ((ArrayList)this.laptimeMgr.toArrayStringLaptimeInfo().get(0)).size();
			
			for (int i = 2; i < j; i++) {
				mTablePrev.addCell(getCell("SCT." + (i - 1) , g10black, ALIGN_CENTER, ALIGN_MIDDLE));
			}

            ArrayList joary = (ArrayList)this.laptimeMgr.toArrayStringBestBestTimeInfo();

			for (int i = 0; i < joary.size(); i++)
			{

				string str = (string)joary.get(i);

				Phrase phrase = new Phrase(secToLaptime(str), g10black);

				PdfPCell cell = getCell(phrase, ALIGN_RIGHT, ALIGN_MIDDLE);

				if (i == 1)
				{
					bestTimeArray.add(str);
				}
				if (i == 0)
				{
					cell.setHorizontalAlignment(ALIGN_CENTER);
				}
				
				mTablePrev.addCell(cell);
			}

            return mTablePrev;
        }
        
        /// <summary>
        /// Formats seconds: text containing "-" becomes "-", numbers get three decimals, and values
        /// over 60 become minutes'seconds with two-digit seconds. Examples: "83.4567" gives
        /// 1'23.457, "125.05" gives 2'05.050, "60" gives 60.000.
        /// </summary>
        string secToLaptime(string as_msg)
        {
			double ad_laptime_sec = 0;
            string works = as_msg;
			if (works.Contains("-"))
			{
				return "-";
			}
			string ls_laptime;
			try
			{
				ad_laptime_sec = java.lang.Double.parseDouble(as_msg);
				ls_laptime = java.lang.String.format("%.3f", new object[] { java.lang.Double.valueOf(ad_laptime_sec) });
			}
			catch (Exception)
			{
				// Unparsable text comes back unchanged, since ad_laptime_sec stays 0 and the
				// minutes step is skipped.
				ls_laptime = as_msg;
			}
			if(ad_laptime_sec > 60) {
				int ii = (int)(ad_laptime_sec / 60);
				ad_laptime_sec = ad_laptime_sec - (ii) * 60;
				ls_laptime = java.lang.String.format("%d'%06.3f", new object[] { java.lang.Integer.valueOf(ii), java.lang.Double.valueOf(ad_laptime_sec) });
			}
			return ls_laptime;
        }

        /// <summary>
        /// Millimetres to points at pintch per inch: 15 mm at 72 gives 15·72/25.4 ≈ 42.52.
        /// </summary>
        private static float mm2pixel(float mm, float pintch) {
            return mm * pintch / 25.4f;
        }
        
        //設定ファイルのコンフィグごとのコースの記述を出力
        protected internal virtual float drawCourceFig(Document doc, PdfContentByte cb) 
        {
            // One figure per course configuration of poi; each after the first starts a new page
            // and the returned y comes from the last. With no configuration nothing is drawn and 0
            // comes back, which makes drawGraphGrid start the first graph on a new page.
            CourseDef def1 = new CourseDef();
            int num = def1.getCourseConfigNum(this.poi);
            float retH = 0;
            for (int i = 0; i < num; i++)
            {
                double[] config = def1.getCourseConfig(this.poi, i);
                if (i > 0)
                {
                    doc.newPage();
                }

                retH = drawCourceFigSub(doc, cb, def1, config, num);
            }

            return retH;
        }

        /// <summary>
        /// Draws the course outline from getCourseLine, the section lines from getCoursePec and
        /// each lap's run line, all rotated, scaled and centred by one configuration, and returns a
        /// y below the figure for the graphs.
        /// </summary>
        protected internal virtual float drawCourceFigSub(Document doc, PdfContentByte cb, CourseDef def
        , double[] config, int num)
        {
            int[][][] lines = def.getCourseLine(this.poi);
            double[][] pecs = def.getCoursePec(this.poi);
            float center_x = (float)(doc.getPageSize().getWidth() / 2f);

            // config[0] scales, config[1] is the width the figure is fitted to, config[3] and
            // config[4] offset x and y, config[5] is the rotation in degrees.
            double ampOrigin = config[0];
            double minOrigin = config[1];
            double ofs_xOrigin = config[3];
            double ofs_yOrigin = config[4];
            double ofs_rotOrigin = config[5];

            // Degrees to radians; every point below goes through the same rotation x·cos − y·sin,
            // x·sin + y·cos.
            double angleToRad = ofs_rotOrigin * 2d * Math.PI / 360d;
            double cosVal = Math.Cos(angleToRad);
            double sinVal = Math.Sin(angleToRad);

            double width = doc.getPageSize().getWidth();
            // With no course outline (no l4j.dat) the best lap's line gives the figure its width and height.
            for (int i = 0; lines == null && i < jsCoorAryRealBest.size(); i++)
            {
                JsCoor c = (JsCoor)jsCoorAryRealBest.get(i);
                minOrigin = Math.Max(minOrigin, Math.Abs(c.x * cosVal - c.y * sinVal) / 5d);
            }
		    // Page width over the fitted width with 10 % spare: a 595 pt page and width 100 give
		    // 5.355.
		    double gamp = width / minOrigin;
		    gamp = gamp * 0.9;
            double amp = ampOrigin * gamp;

		    // The x offset is in the units of config[1], so it is scaled by gamp, not amp.
		    center_x = (float)(center_x + gamp * ofs_xOrigin);

            float height = doc.getPageSize().getHeight();
            JsCoor jj = (JsCoor)this.jsCoorAryRealBest.get(0);

            // Vertical extent of the rotated outline, or of the best lap when there is none, from
            // start values any point replaces; j starts at 1, so each outline polyline's first
            // point is left out.
            double minY = doc.getPageSize().getHeight();
            double maxY = -1d * minY;
            if (lines != null)
            {
                for (int i = 0; i < lines.Length; i++)
                {
                    for (int j = 1; j < lines[i].Length; j++)
                    {
                        double posY = amp * (lines[i][j][0] * sinVal + lines[i][j][1] * cosVal) / 10d;
                        if (posY < minY) { minY = posY; }
                        if (posY > maxY) { maxY = posY; }
                    }
                }
            }

            for (int i = 0; lines == null && i < jsCoorAryRealBest.size(); i++)
            {
                JsCoor c = (JsCoor)jsCoorAryRealBest.get(i);
                double posY = amp * (c.x * sinVal + c.y * cosVal) / 10d;
                if (posY < minY) { minY = posY; }
                if (posY > maxY) { maxY = posY; }
            }

            double ofs_y = -0.0 * (maxY - minY);
            // Puts the figure's highest point 15 pt below the top margin, since drawn y is posY +
            // height.
            height = (float)(height - (maxY - minY * 0f + doc.topMargin() + 15d));
            // With several configurations the configured y offset shifts each figure; with one,
            // ofs_y stays 0.
            if (num > 1)
            {
                ofs_y = -1d * ofs_yOrigin;
            }

            if (lines != null)
            {
                // Course outline in 3 pt light grey, one polyline per entry of lines, coordinates
                // divided by 10 like the sample positions.
                cb.setLineWidth(3f);
                cb.setRGBColorStroke(192, 192, 192);
                for (int i = 0; i < lines.Length; i++)
                {
                    double drawPosX = amp * (lines[i][0][0] * cosVal - lines[i][0][1] * sinVal) / 10d + center_x;
                    double drawPosY = amp * (lines[i][0][0] * sinVal + lines[i][0][1] * cosVal) / 10d + height - ofs_y;
                    cb.moveTo((float)drawPosX, (float)drawPosY);
                    for (int j = 1; j < lines[i].Length; j++)
                    {
                        drawPosX = amp * (lines[i][j][0] * cosVal - lines[i][j][1] * sinVal) / 10d + center_x;
                        drawPosY = amp * (lines[i][j][0] * sinVal + lines[i][j][1] * cosVal) / 10d + height - ofs_y;
                        cb.lineTo((float)drawPosX, (float)drawPosY);
                    }
                    cb.stroke();
                }
            }

            if (pecs != null)
            {
                cb.setLineWidth(3f);
                if (mIsColor)
                {
                    cb.setRGBColorStroke(255, 128, 128);
                }
                else
                {
                    cb.setRGBColorStroke(128, 128, 128);
                }
                for (int i = 0; i < pecs.Length; i++)
                {
                    // Each section line is a point pair x1, y1, x2, y2, scaled by amp without the
                    // division by 10 used for the outline.
                    cb.moveTo((float)(amp * (pecs[i][0] * cosVal - pecs[i][1] * sinVal) + center_x), (float)(amp * (pecs[i][0] * sinVal + pecs[i][1] * cosVal) + height - ofs_y));
                    cb.lineTo((float)(amp * (pecs[i][2] * cosVal - pecs[i][3] * sinVal) + center_x), (float)(amp * (pecs[i][2] * sinVal + pecs[i][3] * cosVal) + height - ofs_y));
                    cb.stroke();
                }
            }

            cb.setLineWidth(1f);
            cb.setRGBColorStroke(0, 0, 0);

            // Run lines use the graphs' colour order: reference 0, best-best 1, compare helpers
            // from 2.
            if (jsCoorAryRealBest != null)
            {
                setColorCb(cb, 0);
                drawRunline(center_x, (float)(height - ofs_y), (float)amp, cosVal, sinVal, cb, jsCoorAryRealBest);
            }

            if (jsCoorAryBestBest != null)
            {
                setColorCb(cb, 1);
                drawRunline(center_x, (float)(height - ofs_y), (float)amp, cosVal, sinVal, cb, jsCoorAryBestBest);
            }
            
            if (null != compareResultHelperArray)
            {

                for (int i1 = 0; i1 < compareResultHelperArray.size(); i1++)
                {
                    ResultHelper resultHelper2 = (ResultHelper)compareResultHelperArray.get(i1);
                    setColorCb(cb, i1 + 2);
                    drawRunline(center_x, (float)(height - ofs_y), (float)amp, cosVal, sinVal, cb, resultHelper2.jsCoorAryRealBest);
                }
            }

            // height + minY − 20, 20 pt below the lowest point when ofs_y is 0. Example: height
            // 700, minY −250 give 430.
            height = (float)(height - (20d - minY));

            def.dispose();

            return height;
        }
        
        /// <summary>
        /// Draws one lap as a polyline: while a sample's gx is positive the line runs straight to
        /// it; otherwise the segment to it becomes a zigzag whose sideways amplitude grows with gx.
        /// </summary>
        protected internal virtual void drawRunline(float centerX, float centerY, float gamp, double cos, double sin, PdfContentByte cb, ArrayList jscoor) 
        {
            double ofsLen = 0;
            double diffLenBef = 0;
            int did = 0;

            // Zigzag spacing and height in sample units, divided by gamp so they look the same at
            // any scale: a point every xx/4 units (1.75 pt on the page) and amplitude gx·xy/2
            // units (7.5·gx pt, so gx −0.8 gives 6 pt).
            double xx = (float)(70f / gamp);
            double xy = (float)(150f / gamp);
            if (null != jscoor)
            {
                JsCoor jj1 = (JsCoor)jscoor.get(0);
                float drawPosX = (float)(gamp * (float)(jj1.x * cos - jj1.y * sin) / 10f) + centerX;
                float drawPosY = (float)(gamp * (float)(jj1.x * sin + jj1.y * cos) / 10f) + centerY;
                cb.moveTo(drawPosX, drawPosY);

                JsCoor jjBef = jj1;
                for (int ji = 1; ji < jscoor.size(); ji++)
                {
                    JsCoor jj = (JsCoor)jscoor.get(ji);

                    // A positive gx ends any zigzag: phase and carried distances reset and the
                    // line joins the sample directly.
                    if (jj.gx > 0)
                    {
                        drawPosX = (float)(gamp * (float)(jj.x * cos - jj.y * sin) / 10f) + centerX;
                        drawPosY = (float)(gamp * (float)(jj.x * sin + jj.y * cos) / 10f) + centerY;
                        cb.lineTo(drawPosX ,drawPosY);
                        // Writes the sample time to the console when a zigzag stretch ends here.
                        if (ofsLen > 0) { Console.WriteLine("clear: " + jj.time); }
                        ofsLen = 0;
                        did = 0;
                        diffLenBef = 0;
                        jjBef = jj;
                        continue;
                    }

                    // Zigzag mode: segment length in raw sample units.
                    double diffLen = Math.Sqrt(Math.Pow(jj.x - jjBef.x, 2) + Math.Pow(jj.y - jjBef.y, 2));

                    // ofsLen rounded down to a multiple of the quarter spacing. Example: xx/4 =
                    // 3.5 and ofsLen 12 give 10.5.
                    double ofsLenCur = ofsLen / (xx / 4);
                    ofsLenCur = (long)ofsLenCur;
                    ofsLenCur *= (xx / 4);

                    double margin = ofsLen + diffLen;
                    double deg1 = getDegBy2Point(jjBef, jj);
                    // Segment direction in radians, negated so that rotating (d1_x, stepLen) lays
                    // stepLen along the segment and d1_x across it.
                    double dega = -2 * Math.PI * (deg1 / 360);

                    double d1_x = 0;
                    // Starts behind jjBef by the remainder left from the previous segment, so the
                    // spacing continues across samples.
                    double stepLen = -diffLenBef;
                    for (double stp = ofsLenCur; stp < margin - (xx / 4); stp = stp + (xx / 4))
                    {
                        // did cycles 0, 1, 2, 3: centre, one side, centre, other side, one zigzag
                        // period.
                        switch (did)
                        {
                            case 0:
                                d1_x = 0;
                                break;
                            case 1:
                                d1_x = (jj.gx * xy / 2);
                                break;
                            case 2:
                                d1_x = 0;
                                break;
                            case 3:
                                d1_x = -1 * jj.gx * xy / 2;
                                break;
                        }
                        Console.WriteLine(did + "," + (ofsLenCur + stepLen));
                        stepLen += xx / 4;

                        // At very small scales the zigzag is dropped and the points fall on jjBef.
                        if (gamp < 0.1) { d1_x = 0; stepLen = 0; }
                        double tx = Math.Cos(dega) * d1_x - Math.Sin(dega) * stepLen;
                        double ty = Math.Sin(dega) * d1_x + Math.Cos(dega) * stepLen;
                        // Offsets are relative to the previous sample; the point then takes the
                        // same rotation and scaling as the straight line.
                        tx += jjBef.x;
                        ty += jjBef.y;
                        drawPosX = (float)(gamp * (float)(tx * cos - ty * sin) / 10f) + centerX;
                        drawPosY = (float)(gamp * (float)(tx * sin + ty * cos) / 10f) + centerY;

                        cb.lineTo(drawPosX,drawPosY);
                        did++;
                        if (did > 3) { did = 0; }
                        // Remainder of the segment after the last zigzag point, carried into the
                        // next segment.
                        diffLenBef = diffLen - stepLen;
                    }

                    // ofsLen sums the distance covered in zigzag mode until the next positive gx.
                    ofsLen += diffLen;
                    jjBef = jj;
                }
                cb.stroke();
            }
        }
        
        /// <summary>
        /// Left-aligned, vertically centred cell with default borders.
        /// </summary>
        private PdfPCell getCell(string phrase, Font font) {
			return getCell(phrase, font, ALIGN_LEFT, ALIGN_MIDDLE);
		}
        
        private PdfPCell getCell(string phrase, Font font, int ai, int av) {
			PdfPCell cell = new PdfPCell();
			cell.setHorizontalAlignment(ai);
			cell.setVerticalAlignment(av);
			cell.setPhrase(new Phrase(phrase, font));
			return cell;
		}    
		
        private PdfPCell getCell(Phrase phrase, int ai, int av) {
			PdfPCell cell = new PdfPCell();
			cell.setHorizontalAlignment(ai);
			cell.setVerticalAlignment(av);
			cell.setPhrase(phrase);
			return cell;
		}    
		
        /// <summary>
        /// Same as the four-argument string version but with border width 0.
        /// </summary>
        private PdfPCell getCell(string phrase, Font font, int ai, int av, float floatw) {
			PdfPCell cell = new PdfPCell();
			cell.setHorizontalAlignment(ai);
			cell.setVerticalAlignment(av);
			cell.setPhrase(new Phrase(phrase, font));
			
			cell.setBorderWidth(0f);
			return cell;
		}
		
		private PdfPCell getCell(string phrase, Font font, float floatw) 
		{
			return getCell(phrase, font, ALIGN_LEFT, ALIGN_MIDDLE, floatw);
		}

        /// <summary>
        /// Stroke colour for line index mArraySize: 0 reference lap, 1 best-best, 2 and 3 the next
        /// lines, any other index grey 192; the grey table is used when mIsColor is false.
        /// </summary>
        void setColorCb(PdfContentByte cb, int mArraySize) 
        {
            if (this.mIsColor)
            {
                switch (mArraySize) {

                    case 0:
                        cb.setRGBColorStroke(COLOR_1_R, COLOR_1_G, COLOR_1_B);
                        break;
                    case 1:
                        cb.setRGBColorStroke(COLOR_2_R, COLOR_2_G, COLOR_2_B);
                        break;
                    case 2:
                        cb.setRGBColorStroke(COLOR_3_R, COLOR_3_G, COLOR_3_B);

                        break;
                    case 3:
                        cb.setRGBColorStroke(COLOR_4_R, COLOR_4_G, COLOR_4_B);
                        break;

                    default:

                        cb.setRGBColorStroke(192, 192, 192);
                        break;
                }
            }
            else
            {
                switch (mArraySize)
                {

                    case 0:
                        cb.setRGBColorStroke(COLOR_1_R_M, COLOR_1_G_M, COLOR_1_B_M);
                        break;
                    case 1:
                        cb.setRGBColorStroke(COLOR_2_R_M, COLOR_2_G_M, COLOR_2_B_M);
                        break;
                    case 2:
                        cb.setRGBColorStroke(COLOR_3_R_M, COLOR_3_G_M, COLOR_3_B_M);

                        break;
                    case 3:
                        cb.setRGBColorStroke(COLOR_4_R_M, COLOR_4_G_M, COLOR_4_B_M);
                        break;

                    default:

                        cb.setRGBColorStroke(192, 192, 192);
                        break;
                }
            }
        }
        /// <summary>
        /// Fill-colour twin of setColorCb with the same index mapping, used for the speed labels.
        /// </summary>
        void setTextColorCb(PdfContentByte cb, int mArraySize) 
        {
            if (this.mIsColor)
            {

                switch (mArraySize) {

                    case 0:
                        cb.setRGBColorFill(COLOR_1_R, COLOR_1_G, COLOR_1_B);
                        break;
                    case 1:
                        cb.setRGBColorFill(COLOR_2_R, COLOR_2_G, COLOR_2_B);
                        break;
                    case 2:
                        cb.setRGBColorFill(COLOR_3_R, COLOR_3_G, COLOR_3_B);

                        break;
                    case 3:
                        cb.setRGBColorFill(COLOR_4_R, COLOR_4_G, COLOR_4_B);
                        break;

                    default:

                        cb.setRGBColorFill(192, 192, 192);
                        break;
                }
            }
            else
            {
                switch (mArraySize)
                {

                    case 0:
                        cb.setRGBColorFill(COLOR_1_R_M, COLOR_1_G_M, COLOR_1_B_M);
                        break;
                    case 1:
                        cb.setRGBColorFill(COLOR_2_R_M, COLOR_2_G_M, COLOR_2_B_M);
                        break;
                    case 2:
                        cb.setRGBColorFill(COLOR_3_R_M, COLOR_3_G_M, COLOR_3_B_M);

                        break;
                    case 3:
                        cb.setRGBColorFill(COLOR_4_R_M, COLOR_4_G_M, COLOR_4_B_M);
                        break;

                    default:

                        cb.setRGBColorFill(192, 192, 192);
                        break;
                }
            }
        }
        
        /**
         * XYの２点からその２点を結ぶ直線が垂直方向を0として右回りに何度で交わるかを計算
         */
        public static double getDegBy2Point(JsCoor as_org, JsCoor as_dst) 
        {
            // The abs-and-sign steps leave l_x = dst.x − org.x and l_y = dst.y − org.y; Atan2(dx,
            // dy) then gives degrees clockwise from +y, −180 to 180. Examples: (0,0)→(0,10) is 0,
            // (0,0)→(10,0) is 90, (0,0)→(10,10) is 45, equal points give 0.
            double l_x = (double) Math.Abs(as_org.x - as_dst.x);
            double l_y = (double) Math.Abs(as_org.y - as_dst.y);

            if (as_org.x > as_dst.x)
            {
                l_x *= -1;
            }
            if (as_org.y > as_dst.y)
            {
                l_y *= -1;
            }

            return (Math.Atan2(l_x, l_y) * 360 / (2 * Math.PI));
        }

        /// <summary>
        /// Draws an empty graph below hOfs with gridlines, left labels, a rotated title, section
        /// markers and a frame, and returns its bottom y; a value v belongs at (v − minGrid)·gain +
        /// that y.
        /// </summary>
        protected internal virtual float drawGraphGrid(Document doc, float hOfs, PdfContentByte cb,
            ArrayList pecLenForGraphArray,
            float step, float maxGrid, float minGrid, float gain, float orgx, float dstx, string title) 
        {


            BaseFont bf = null;
            try
            {
                bf = BaseFont.createFont("Helvetica", "Cp1252", false);
            }

            catch (DocumentException e)
            {
                e.printStackTrace();
            }
            catch (java.io.IOException e)
            {
                e.printStackTrace();
            }

			// Graph height is gain·(maxGrid − minGrid). Example: speed grid 10–180 at gain 2 takes
			// 340 pt.
			hOfs -= (gain)*(maxGrid-minGrid);
			
			// If the graph would reach the bottom margin, a new page starts and the graph's top
			// goes 40 pt below the top edge.
			if(hOfs < doc.bottomMargin() ) {
				hOfs = doc.getPageSize().getHeight();
				doc.newPage();
				hOfs -= 40;
				
				hOfs -= (gain)*(maxGrid-minGrid);
			}

			cb.setLineWidth(0.1f);

            cb.setRGBColorStroke(128, 128, 128);
			
			// One gridline and label per step from minGrid up to maxGrid; the line at exactly 0 is
			// black, others grey.
			for (float x = minGrid; x <= maxGrid; x+=step) {
                    if (x == 0)
                    {
                        cb.setRGBColorStroke(0, 0, 0);
                        cb.setLineWidth(0.3f);
                    }
                    else
                    {
                        cb.setRGBColorStroke(128, 128, 128);
                        cb.setLineWidth(0.3f);
                    }
                    cb.moveTo(orgx - 5, (x - minGrid) * gain + hOfs);
                    cb.lineTo(dstx, (x - minGrid) * gain + hOfs);

                    cb.stroke();

                    cb.beginText();
                    cb.setFontAndSize(bf, 8);
                    // Labels are right-aligned 8 pt left of the plot.
                    cb.showTextAligned(2, java.lang.String.format("%.1f", new object[] { java.lang.Float.valueOf(x + 0.005f) }), orgx - 8, (x - minGrid) * gain + hOfs, 0);
                    cb.endText();
			}
						cb.beginText();
						cb.setFontAndSize(bf, 8);
						// Title rotated 90° at 0.6·orgx (48 pt with orgx 80), centred on the graph
						// height.
						cb.showTextAligned(1, title,  orgx * 0.6f , (0.5f*(maxGrid-minGrid)) * gain + hOfs, 90);
						cb.endText();
			cb.setLineWidth(0.3f);

            if (mIsColor)
            {
                cb.setRGBColorStroke(255, 128, 128);
            }
            else
            {
                cb.setRGBColorStroke(128, 128, 128);
            }
            // Marker positions scale by this helper's reference lap length, since the array holds
            // distances along that lap; that lap must be non-empty.
            float fMaxLen = ((JsCoor)jsCoorAryRealBest.get(jsCoorAryRealBest.size() - 1)).len;
            for (int i = 0; i < pecLenForGraphArray.size(); i++)
            {
                float jjj = ((java.lang.Float)pecLenForGraphArray.get(i)).floatValue();
                float drawLen = ((dstx - orgx ) * jjj ) / fMaxLen;
                    //PEC線の表示
                cb.moveTo(drawLen + orgx, 
                    (maxGrid-minGrid)*gain * 0+ hOfs);
                
                cb.lineTo(drawLen + orgx,
                    (maxGrid-minGrid)*gain * 1+ hOfs);
                cb.stroke();
            }
						// Frame around the plot area.
						cb.setRGBColorStroke(0, 0, 0);
						cb.moveTo(orgx, 		(maxGrid-minGrid)*gain * 0+ hOfs);
						cb.lineTo(orgx, 		(maxGrid-minGrid)*gain * 1+ hOfs);
						cb.lineTo(dstx, 		(maxGrid-minGrid)*gain * 1+ hOfs);
						cb.lineTo(dstx, 		(maxGrid-minGrid)*gain * 0+ hOfs);
						cb.lineTo(orgx, 		(maxGrid-minGrid)*gain * 0+ hOfs);
						cb.stroke();

			return hOfs;
        }

    }
#endregion
}
