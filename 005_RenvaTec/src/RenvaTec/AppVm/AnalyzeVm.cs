/*
 * Keeps the loaded recording items and the subset of scopes drawn on the graph, and plays them
 * back against one shared position. Adding or removing a scope updates the longest trip time and
 * distance, and refreshGraphInfo turns these into the graph axis length for the current search
 * mode. Setting playStatus starts or stops a background thread that advances currentTimePos from a
 * stopwatch about every 15 ms and derives currentDistPos from the first loaded item. The delegates
 * returned by getDelgateGetValue and getDelgateGetScopeValue read _currentPos each time they are
 * called. That field is written by the tick thread and by setSeekPos. Items should be loaded and
 * scopes added before PLAY, because the thread reads the first loaded item and the drawn scopes.
 */
using QuavoZa;
using TellaVia;
using RenvaTec.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace RenvaTec.AppVm {
  public class AnalyzeVm : INotifyPropertyChanged {

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// 現在の位置
    /// search mode に応じて時刻または距離
    /// </summary>
    private float _currentPos { get; set; }

    public float currentDistPos { get; private set; }

    public float currentTimePos { get; private set; }

    public float camZoom { get; set; } = 1.0f;

    public float graphZoomX { get; set; } = 1.0f;

    /// <summary>
    /// Set by refreshGraphInfo to maxProgTime in TIME mode or to maxDistance in DISTANCE mode.
    /// </summary>
    public float graphLengthX { get; private set; } = 0f;

    /// <summary>
    /// Longest trip time among the drawn scopes, which is also where playback stops. While a live
    /// scope is drawn, the tick thread overwrites it with the live trip time plus 400 ms.
    /// </summary>
    public float maxProgTime = 0f;

    public float maxDistance = 0f;

    public enum SearchMode {
      TIME,
      DISTANCE
    };

    private SearchMode _searchMode = SearchMode.TIME;
    public SearchMode searchMode {
      get {
        return _searchMode;
      }
      // Changing the mode stops playback, which zeroes both positions, and then switches every
      // loaded item's inner data to the new mode.
      set {
        _searchMode = value;
        playStatus = PlayStatus.STOP;
        refreshGraphInfo();
      }
    }

    /// <summary>
    /// Joins the short file name and the start time into the stored item name. For example,
    /// "run.log" with fromUnixTimeMs 1500.4 gives "run.log!1500", because "F0" rounds to a whole
    /// number.
    /// </summary>
    public const char DELIMITER = '!';

    public float progress0to1 = 0f;

    public const string LAPTIMER_KEYWORD = "LAPTIMER_DATA";

    public List<Scope> scopeList { get; private set; } = new List<Scope>();

    public string stopMsg = "";

    public List<LoadItem> listLoadItem { get; private set; } = new List<LoadItem>();

    //描画用stopwatch
    private Stopwatch swatch = new Stopwatch();
    /// <summary>
    /// Added to the stopwatch's elapsed time to give the play time. PLAY copies currentTimePos into
    /// it so playback resumes from the seek position, and the tick thread lowers it to hold
    /// playback near the live end.
    /// </summary>
    private long swatchOfsMs = 0;

    //スレッドtick関係
    private Thread thTick;
    private bool _thTickActive = false;

    /// <summary>
    /// Resets the lists and the axis values to their initial state. It does not change playStatus,
    /// searchMode or poi.
    /// </summary>
    public void Clear() {

      scopeList.Clear();
      listLoadItem.Clear();
      currentDistPos = 0f;
      currentTimePos = 0f;
      camZoom = 1.0f;
      graphZoomX = 1.0f;
      graphLengthX = 0f;
      maxProgTime = 0f;
      maxDistance = 0f;
    }

    /// <summary>
    /// ファイル名で検索 第2引数がnullの場合、ファイルIOを行う
    /// 第2引数が　与えられている場合、ファイルIO は行わない
    /// </summary>
    /// <param name="shortFileName"></param>
    /// <param name="ary">file の byte数</param>
    /// <returns></returns>
    public LoadItem loadItem(string shortFileName, byte[] ary = null, double fromUnixTimeMs = 0, double durationMs = double.MaxValue) {

      // Playback is stopped before any lookup or load. The match against existing items is decided
      // by LoadItem.isEqual.
      playStatus = PlayStatus.STOP;
      // The same file loaded from another start time or for another duration becomes a separate
      // item. A repeated name and span returns the existing item without reloading.
      string fileName = shortFileName + DELIMITER + fromUnixTimeMs.ToString("F0"); ;
      int idxLoad = this.getLoadItemIndex(shortFileName, fromUnixTimeMs, durationMs);
      if(idxLoad != -1) {
        return listLoadItem[idxLoad];
      }
      LoadItem loadItem = new LoadItem(fileName, ary, fromUnixTimeMs, durationMs);

      listLoadItem.Add(loadItem);

      //最初のファイルは自動的に scopeに追加する
      if(scopeList.Count == 0 && (loadItem.defaultScope != null) && (shortFileName.CompareTo(AnalyzeVm.LAPTIMER_KEYWORD) != 0)) {
        this.setDrawScope(loadItem.defaultScope);
      }
      return loadItem;
    }

    /// <summary>
    /// 指定した座標の近くのコースを POIリストに格納して得る
    /// </summary>
    /// <param name="item"></param>
    /// <param name="lines"></param>
    public List<POI> getPoiListByLoadItem(LoadItem item, List<string> lines) {
      // The origin is stored in 1/128 arc-seconds, so it is divided by 128, 60 and 60 to give
      // degrees. For example, 460800 gives 1.0°.
      double lonxDeg = item.inner.orgLonx128 / 128.0 / 60.0 / 60.0;
      double latyDeg = item.inner.orgLaty128 / 128.0 / 60.0 / 60.0;
      return getPoiListByLonLatDeg(lonxDeg, latyDeg, lines);
    }

    /// <summary>
    /// A new CourseMgr is built from the lines on each call, and it returns the POIs within rangeM
    /// of the point, 5000 by default.
    /// </summary>
    public List<POI> getPoiListByLonLatDeg(double lonxDeg, double latyDeg, List<string> lines, float rangeM = 5000f) {
      CourseMgr courseMgr = new CourseMgr(lines);
      return courseMgr.getPoiList(lonxDeg, latyDeg, rangeM);
    }

    public POI poi { get; private set; } = null;

    /// <summary>
    /// This must run before updateLoadItemByPOI, which reads poi.cp from the POI stored here.
    /// </summary>
    public void setPoi(POI poi, List<string> lines) {
      this.poi = poi;
      poi.loadTxt(lines);
    }

    public void updateLoadItemByPOI(LoadItem item) {
      double lonxDeg = item.inner.orgLonx128 / 128.0 / 60.0 / 60.0;
      double latyDeg = item.inner.orgLaty128 / 128.0 / 60.0 / 60.0;
      // The offsets are the distances from the POI point to the item origin, measured along
      // longitude only and along latitude only. Each is made negative when the item origin lies
      // west or south of the POI, so that adding it rebases every x/y metric value onto the POI
      // point.
      float offsetXm = (float)FLSingleton.getLineLengthDeg(poi.cp[0], poi.cp[1], lonxDeg, poi.cp[1]);
      float offsetYm = (float)FLSingleton.getLineLengthDeg(poi.cp[0], poi.cp[1], poi.cp[0], latyDeg);
      if(poi.cp[0] > lonxDeg) {
        offsetXm *= -1;
      }
      if(poi.cp[1] > latyDeg) {
        offsetYm *= -1;
      }
      int idxX = item.inner.getIndex("xMetric[m]");
      int idxY = item.inner.getIndex("yMetric[m]");
      for(int i = 0, iEnd = item.inner.data.Count; i < iEnd; ++i) {
        item.inner.data[i][idxX] += offsetXm;
        item.inner.data[i][idxY] += offsetYm;
      }
      // The new origin is the POI point, converted back to 1/128 arc-seconds so it matches the
      // rebased metric values.
      item.inner.orgLonx128 = poi.cp[0] * 128.0 * 60.0 * 60.0;
      item.inner.orgLaty128 = poi.cp[1] * 128.0 * 60.0 * 60.0;
    }

    /// <summary>
    /// 表示用リストに追加する。
    /// 追加する要素は、LoadItem に含まれる要素
    /// 既に登録されている場合は、追加しない
    /// </summary>
    /// <param name="scope"></param>
    public void setDrawScope(Scope scope) {

      if(scopeList.Contains(scope)) {return;}// すでに追加されている場合は 追加しない

      //最長の距離と時刻をセット
      float time = scope.getTripTimeMs();
      if(maxProgTime < time) {
        maxProgTime = time;
      }
      time = scope.getTripDistanceMetric();
      if(maxDistance < time) {
        maxDistance = time;
      }

      //プロパティパネルのリストに追加
      scopeList.Add(scope);
      List<Scope> lScoper = new List<Scope>(scopeList);

      // The new scope decides how the whole list is ordered. If it is live, the list is sorted by
      // start time with the newest first, by negating fromTimeMs. Otherwise the list is sorted by
      // trip time with the shortest first.
      if(scope.inner.isLive) {
        var orderdScoper = lScoper.OrderBy(s => s.fromToInfo.fromTimeMs * -1);
        scopeList.Clear();
        for(int i = 0; i < lScoper.Count; ++i) {
          scopeList.Add(orderdScoper.ElementAt(i));
        }
      }
      else {
        //並び替え
        var orderedScoper = lScoper.OrderBy(s => s.getTripTimeMs());
        scopeList.Clear();
        for(int i = 0; i < lScoper.Count; ++i) {
          scopeList.Add(orderedScoper.ElementAt(i));
        }
      };
      scope.isChecked = true;
      this.refreshGraphInfo(); 
    }

    /// <summary>
    /// リアルタイムプロットの scope を表示リストから削除する。
    /// </summary>
    /// <param name="scope"></param>
    public void setLiveDrawScope(Scope scope) {
      // Keeps every non-live scope in its current order. maxProgTime, maxDistance and the graph
      // info are left as they were.
      List<Scope> removeScopeList = new List<Scope>();
      foreach(Scope scp in scopeList) {
        if(!scp.inner.isLive) {
          removeScopeList.Add(scp);
        }
      }
      scopeList.Clear();
      foreach(Scope scp in removeScopeList) {
        scopeList.Add(scp);
      }
    }

    /// <summary>
    /// 表示リストから削除する
    /// </summary>
    /// <param name="scope"></param>
    public void removeDrawScope(Scope scope) {
      if(!scopeList.Contains(scope)) {return;}

      scope.isChecked = false;
      scopeList.Remove(scope);

      //maxProgTime maxDistance を繰り返し処理で見直す COSTの高い見直し
      maxProgTime = 0;
      maxDistance = 0;

      foreach(Scope s in scopeList) {
        float time = s.getTripTimeMs();
        if(maxProgTime < time) {
          maxProgTime = time;
        }
        time = s.getTripDistanceMetric();
        if(maxDistance < time) {
          maxDistance = time;
        }
      }

      this.refreshGraphInfo();
    }

    /// <summary>
    /// プロットリストをクリア
    /// </summary>
    public void clearDrawScope() {
      // Unlike removeDrawScope, this does not reset isChecked on the scopes and does not call
      // refreshGraphInfo.
      scopeList.Clear();
      maxProgTime = 0;
      maxDistance = 0;
    }

    /// <summary>
    /// scopeList に登録されている要素に合わせて、メモリ軸を決定して、
    /// 表示記録データを presetする。
    /// </summary>
    private void refreshGraphInfo() {

      //メモリの再構築
      graphZoomX = 0f;
      if(this._searchMode == SearchMode.TIME) {
        graphLengthX = maxProgTime;
      }
      else {
        graphLengthX = maxDistance;
      }

      //表示記録データの再構築
      foreach(LoadItem item in listLoadItem) {
        // Every loaded item is switched to the mode, including items with no drawn scope.
        item.inner.setSearchMode(this.searchMode);
      }
    }

    /// <summary>
    /// アイテムを UnLoadする
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    public bool unLoadItem(LoadItem item) {
      if(item != null) {
        throw new NotImplementedException("[TODO] Item to Scope update");
      }
      ;
      playStatus = PlayStatus.STOP;

      listLoadItem.Remove(item);

      //maxプロットデータの再検索
      maxProgTime = 0;
      maxDistance = 0;

      foreach(LoadItem i in listLoadItem) {
        Scope Scope = i.defaultScope;
        float time = Scope.getTripTimeMs();
        if(maxProgTime < time) {
          maxProgTime = time;
        }
        time = Scope.getTripDistanceMetric();
        if(maxDistance < time) {
          maxDistance = time;
        }
      }
      this.refreshGraphInfo();
      return true;
    }

    /// <summary>
    /// LoadItemの リストを検索するインデックスをさがす
    /// </summary>
    /// <param name="filename"></param>
    /// <param name="from"></param>
    /// <param name="to"></param>
    /// <returns></returns>
    private int getLoadItemIndex(string filename, double from = 0, double to = -1) {
      // A linear search that returns the index of the first item matching through isEqual, or -1
      // if none does.
      int i = 0;
      foreach(var l in listLoadItem) {
        if(l.isEqual(filename, from, to)) {
          return i;
        }
        ++i;
      }
      return -1;
    }

    /// <summary>
    /// 再生状態
    /// </summary>
    public enum PlayStatus {
      PLAY,
      PAUSE,
      PLAY_REWIND,
      STOP
    }
    private PlayStatus _playStatus = PlayStatus.PAUSE;
    public PlayStatus playStatus {
      get {
        return _playStatus;
      }
      set {
        _playStatus = value;

        switch(_playStatus) {
          case PlayStatus.PLAY:
            // The stopwatch restarts from zero in startTick, so this offset makes play time
            // continue from the current position.
            this.swatchOfsMs = (long)currentTimePos;
            this.startTick();
            break;
          case PlayStatus.PAUSE:
            this.stopTick();
            break;
          case PlayStatus.PLAY_REWIND:
            // Both positions are zeroed, and then the setter runs again with PLAY, so the offset
            // taken becomes 0.
            this.currentDistPos = 0;
            this.currentTimePos = 0;
            this.playStatus = PlayStatus.PLAY;
            break;
          case PlayStatus.STOP:
            this.currentDistPos = 0;
            this.currentTimePos = 0;
            this.stopTick();
            break;
        }
      }
    }

    /// <summary>
    /// 距離/時刻に合わせて再生をすすめる
    /// swatch.Tick の待ち時間中、スレッドが途中で殺される
    /// </summary>
    private void startTick() {
      // Any previous thread is ended and the stopwatch is reset before it starts again.
      stopTick();
      swatch.Start();

      // This is looked up once here. If no scope is live at start, the thread never searches for
      // one again and only appends a note to stopMsg.
      List<float[]> liveInnrData = null;
      foreach(Scope scp in scopeList) {
        if(scp.inner.isLive) {
          liveInnrData = scp.inner.data;
          break;
        }
      }

      if(listLoadItem.Count == 0) {
        return;
      }
      _thTickActive = true;

      //スレッドサイド
      InnerDataList innr = listLoadItem[0].inner;
      int idxDist = innr.getIndex("Distance[m]");
      thTick = new Thread(new ThreadStart(() => {

        while(_thTickActive) {


          // For example, resuming at 2000 ms after 500 ms of elapsed time gives t = 2500.
          float t = (float)(swatch.ElapsedMilliseconds + swatchOfsMs);
          if(liveInnrData != null) {
            if(swatch.IsRunning) {
              stopMsg = "RUNNING";
            } else {
              stopMsg = "STOP";
            }

            try {
              FromToInfo fromToInfo = null;
              foreach(Scope scp in scopeList) {
                if(scp.inner.isLive) {
                  liveInnrData = scp.inner.data;
                  fromToInfo = scp.fromToInfo;
                  break;
                }
              }

              stopMsg += "|";
              float ofsTimeMs = (fromToInfo != null) ? fromToInfo.tripTimeMs : 0f;
              stopMsg += "|";
              // Keeps the end 400 ms past the live data, so the stop check below does not fire
              // while data keeps arriving. Without a live scope the end is left as it is.
              if(fromToInfo != null) {
                maxProgTime = ofsTimeMs + 400;
              }
              if((fromToInfo != null) && (t >= (ofsTimeMs - 400))) {  //最後の400ms
                stopMsg += ":";
                // For example, with a live trip time of 10000 and t = 9800, t is 200 past 9600, so
                // the offset drops by 200 and t becomes 9600. Playback therefore stays 400 ms
                // behind the live end.
                swatchOfsMs -= (long)(t - (ofsTimeMs - 400));
                t = (float)(swatch.ElapsedMilliseconds + swatchOfsMs);
                if(t < 0) {
                  t = 0;
                  swatchOfsMs = 0;
                }
              }
              stopMsg += "|";
              stopMsg += " " + t.ToString() + " " + maxProgTime.ToString();
            }
            catch(Exception e) {
              stopMsg += " " + e.ToString();
              Thread.Sleep(15);
              continue;
            }
          }
          else {
            stopMsg += " liveInnrData is null";
          }

          // Past the end, playback switches to STOP from inside the thread itself and the loop is
          // left.
          if(t > maxProgTime) {
            currentTimePos = maxProgTime;
            currentDistPos = maxDistance;
            this.playStatus = PlayStatus.STOP;
            break;
          }

          currentTimePos = t;
          // The lookup is by time, so the first item is put in TIME mode just for this call and
          // then returned to the current mode.
          innr.setSearchMode(SearchMode.TIME);
          currentDistPos = innr.getInterMidiValue(t, idxDist, null, true, false);
          innr.setSearchMode(searchMode);

          if(searchMode == SearchMode.TIME) {
            _currentPos = t;
          }
          else {
            _currentPos = currentDistPos;
          }

          Thread.Sleep(15);
        }
        _thTickActive = false;
      }));
      thTick.Start();
    }


    /// <summary>
    /// 再生停止
    /// </summary>
    private void stopTick() {
      // Join waits up to 100 ms for the loop to see the cleared flag before Abort is tried. Any
      // exception from either call is swallowed, so thTick is always cleared.
      swatch.Stop();
      swatch.Reset();

      if(thTick != null) {
        _thTickActive = false;
        try {
          thTick.Join(100);
          if(thTick.IsAlive) {
            thTick.Abort();
          }
        }
        catch(Exception) {
        }
      }
      thTick = null;
    }

    public void setSeekPos(float timeMsOrMetor) {
      // Only the position for the current mode changes. During PLAY the tick thread overwrites
      // currentTimePos on its next pass, so a time seek takes effect at the next PLAY.
      if(searchMode == SearchMode.TIME) {
        currentTimePos = timeMsOrMetor;
        _currentPos = currentTimePos;
      }
      else {
        currentDistPos = timeMsOrMetor;
        _currentPos = currentDistPos;
      }
    }

    public delegate float delegateGetValue();

    /// <summary>
    /// Returns null when the item has no such column. Otherwise the delegate reads _currentPos on
    /// each call, so it follows playback and seeking without being rebuilt.
    /// </summary>
    public delegateGetValue getDelgateGetValue(LoadItem item, string legendName) {
      int idxLegend = item.inner.getIndex(legendName);
      if(idxLegend == -1) {
        return null;
      }
      return () => {
        return item.inner.getInterMidiValue(this._currentPos, idxLegend, null, true, false);
      };
    }

    public delegateGetValue getDelgateGetScopeValue(Scope scope, string legendName) {
      int idxLegend = scope.inner.getIndex(legendName);

      if(idxLegend == -1) {
        return null;
      }
      // Each returned delegate gets its own SeekHelper, which is reused across that delegate's
      // calls and shared with no other delegate.
      SeekHelper seekHelper = new SeekHelper();
      switch(legendName) {
        case "Distance[m]":
          return () => {
            return scope.getIntermidiProgDistanceValue(_currentPos, idxLegend, seekHelper);
          };
        case "progtime[ms]":
          return () => {
            return scope.getIntermidiProgTimeValue(_currentPos, idxLegend, seekHelper);
          };
        case "Heading[deg]":
          // Heading passes true as the last argument, where the default case passes false.
          return () => {
            return scope.getIntermidiateValue(_currentPos, idxLegend, seekHelper, true, true);
          };
        default:
          return () => {
            return scope.getIntermidiateValue(_currentPos, idxLegend, seekHelper, true, false);
          };
      }
    }
  }


}
