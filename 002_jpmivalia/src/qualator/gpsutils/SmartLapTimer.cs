/*
 * Times laps from a stream of GPS fixes held by an AsGpsComposit, using timing points built from
 * strings. Each doVisitRmcInfo call takes the newest fix and finds the nearest point. It tests
 * whether the segment from the previous fix crossed that point, then records crossings, lap times
 * and the best lap. It then replays the stored best lap up to the same elapsed time, giving a
 * distance to it and whether the current run is behind. Circuit mode times successive crossings,
 * while gymkhana mode times from a start crossing and commits the result after a stop.
 */
using System;
using IKVM.Runtime;
using java.lang;
namespace jp.mivalia.qualator.gpsutils
{
	using java.util;
	
	
	
	public class SmartLapTimer : java.lang.Object
	{
		/// <summary>
		/// Timing points from addPec, searched by getNearestPec.
		/// </summary>
		internal ArrayList mPecAry;
		/// <summary>
		/// Crossings in order; lap times and the best lap's start and goal are read from
		/// neighbouring entries.
		/// </summary>
		internal ArrayList mCrossedPecAry;
		internal Pec mGymkhanaStartPec = null;
		internal AsGpsComposit mAsGpsComposit = null;
		internal AsGpsRmcLeaf mRmc = null;
		internal AsGpsRmcLeaf mPreRmc = null;
		internal AsGpsRmcLeaf mRmcBest = null;
		internal AsGpsRmcLeaf mPreRmcBest = null;
		/// <summary>
		/// Elapsed, lap and best times are in seconds; -1 means not yet known.
		/// </summary>
		internal double mProgTime = -1;
		internal double mLapTime = -1;
		internal double mBestTime = -1;
		internal double mPecLength = -1;
		/// <summary>
		/// Record index where the best lap starts, replay offset into it (-1 restarts the replay),
		/// and the index in mCrossedPecAry of its end crossing.
		/// </summary>
		internal int mBestTimeStartRmcIndex = -1;
		internal int mBestTimeProgressOfs = -1;
		internal int mBestTimeGoalPecIndex = -1;
		/// <summary>
		/// GPS time when speed first dropped below the stop threshold; -1 while moving.
		/// </summary>
		internal long mStopOriginTimeMillis = -1;
		internal Pec mWorkPec = new Pec();
		private bool mChataringAvoid = false;
		private double mBestOriginTimeMills = 0;
		private double mBestDestinationTimeMills = 0;
		private double mCurToBestDiffLength = -1;
		private bool isDelay = false;
		
		
		/// <summary>
		/// Returns the distance from the current fix to the closest timing point and copies that
		/// point into outPec. Returns -1 before any fix or point list exists.
		/// </summary>
		public virtual double getNearestPec(Pec outPec)
		{
			if (mPecAry == null)
			{
				return - 1;
			}
			
			if (mRmc == null)
			{
				return - 1;
			}
			
			double dis = 99999;
			Pec finPec = null;
			for (int i = 0; i < mPecAry.size(); i++)
			{
				double curDis = (double) (FLSingleton.getLineLength128(mRmc.m_LonX128, mRmc.m_LatY128, ((Pec) mPecAry.get(i)).mLonXC_128, ((Pec) mPecAry.get(i)).mLatYC_128));
				if (curDis < dis)
				{
					dis = curDis;
					finPec = (Pec) mPecAry.get(i);
				}
			}
			Pec.copy(finPec, outPec);
			return dis;
		}
		
		/// <summary>
		/// Finds the best lap's fix at the current elapsed time; it does nothing until a best lap
		/// with a start index above 0 exists.
		/// </summary>
		private void  updateCompareData()
		{
			if (mBestTimeStartRmcIndex <= 0)
			{
				return ;
			}
			
			if (mProgTime <= 0)
			{
				mBestTimeProgressOfs = - 1;
				mCurToBestDiffLength = - 1;
				return ;
			}
			
			if (mBestTimeProgressOfs == - 1)
			{
				// First call in a lap: both best-lap cursors start at the best lap's first record,
				// and its origin is the crossing that opened it.
				mRmcBest.loadFromRandomAccessFile(mBestTimeStartRmcIndex);
				mPreRmcBest.loadFromRandomAccessFile(mBestTimeStartRmcIndex);
				mBestOriginTimeMills = (double) ((Pec) mCrossedPecAry.get(mBestTimeGoalPecIndex - 1)).mCrossTimeMillis;
				mBestDestinationTimeMills = (double) ((Pec) mCrossedPecAry.get(mBestTimeGoalPecIndex)).mCrossTimeMillis;

				mBestTimeProgressOfs = 0;
				mCurToBestDiffLength = 0;
			}
			double curBestTime;
			// Advances through the best lap's records until one is later than the current
			// progress. For example, 12.0 s with records at 11.8 s and 12.3 s stops on the 12.3 s
			// one. The offset persists, so each call resumes where the last one stopped, and it
			// stops advancing once progress exceeds the best time.
			while (true)
			{
				mRmcBest.loadFromRandomAccessFile(mBestTimeStartRmcIndex + mBestTimeProgressOfs);
				curBestTime = (double) ((mRmcBest.getGpsMillis() - mBestOriginTimeMills) / 1000.0);
				if (mProgTime < curBestTime)
				{
					break;
				}
				
				if (mProgTime > mBestTime)
				{
					break;
				}
				
				mBestTimeProgressOfs++;
			}
			
			mPreRmcBest.loadFromRandomAccessFile(mBestTimeStartRmcIndex + mBestTimeProgressOfs - 1);
			// Distance from the current fix to the best lap's fix at about the same elapsed time.
			mCurToBestDiffLength = (double) (FLSingleton.getLineLength128(mRmc.m_LonX128, mRmc.m_LatY128, mRmcBest.m_LonX128, mRmcBest.m_LatY128));
		}
		
		/// <summary>
		/// The run counts as ahead only when the bearing from the best-lap fix to the current fix
		/// lies within 90 degrees of the current heading. For example, heading 30 with bearing 100
		/// is not delayed. With no known distance, isDelay keeps its old value.
		/// </summary>
		private void  updateIsDelay()
		{
			if (mCurToBestDiffLength <= 0)
			{
				return ;
			}
			
			double depCur = (double) (FLSingleton.getDegBy2Point(mPreRmc, mRmc));
			double depBest = (double) (FLSingleton.getDegBy2Point(mRmcBest, mRmc));

			isDelay = true;
			if (depCur >= - 90 && depCur <= 90)
			{
				if ((depCur - 90 < depBest) && (depBest < depCur + 90))
				{
					isDelay = false;
				}
			}
			else
			{
				// The outer branches handle the window crossing the 180/-180 boundary, e.g.
				// heading 135 accepts bearings above 45 or below -135, and heading -135 bearings
				// below -45 or above 135.
				if (depCur > 90)
				{
					if ((depCur - 90 < depBest) || (depBest < - 270 + depCur))
					{
						isDelay = false;
					}
				}
				if (depCur < - 90)
				{
					if ((depBest < depCur + 90) || (270 + depCur < depBest))
					{
						isDelay = false;
					}
				}
			}
		}
		
		/// <summary>
		/// In gymkhana mode, a stop below 20 in getSpdKmhX10 units lasting over 10000 ms of GPS
		/// time ends the run. A positive lap time that beats the best is saved, and clearing the
		/// start time lets the next crossing begin a new run.
		/// </summary>
		private void  resetIfStopForGymkhana()
		{
			if (mGymkhanaStartPec == null)
			{
				return ;
			}
			
			if (mRmc.getSpdKmhX10() < 20)
			{
				if (mStopOriginTimeMillis < 0)
				{
					mStopOriginTimeMillis = mRmc.getGpsMillis();
				}
				long difMillis = mRmc.getGpsMillis() - mStopOriginTimeMillis;
				if (difMillis > 10000)
				{
					// 結果を登録して記録終了。
					if (mLapTime > 0)
					{
						if ((mLapTime < mBestTime) || (mBestTime == - 1))
						{
							mBestTime = mLapTime;
							// The start and goal entries are the last two in mCrossedPecAry.
							mBestTimeStartRmcIndex = ((Pec) mCrossedPecAry.get(mCrossedPecAry.size() - 2)).mCrossToIndex;
							mBestTimeGoalPecIndex = mCrossedPecAry.size() - 1;
						}
					}
					// リセット
					mGymkhanaStartPec.mCrossTimeMillis = - 1;
					mStopOriginTimeMillis = -1;
				}
			}
			else
			{
				// Any movement restarts the stop timer.
				mStopOriginTimeMillis = -1;
			}
		}
		
		public SmartLapTimer()
		{
			mPecAry = new ArrayList();
			mCrossedPecAry = new ArrayList();
		}
		
		public virtual void  setGymkhanaMode()
		{
			mGymkhanaStartPec = new Pec();
		}
		
		public virtual void  setCircuitMode()
		{
			mGymkhanaStartPec = null;
		}
		
		public virtual void  addPec(System.String pec)
		{
			mPecAry.add(new Pec(pec));
		}
		
		public virtual void  setAsGpsComposit(AsGpsComposit comp)
		{
			mAsGpsComposit = comp;
		}
		
		
		/// <summary>
		/// Call once per new record. The previous current record becomes mPreRmc, so crossings are
		/// tested between successive calls, not necessarily adjacent records. The compare, delay
		/// and stop steps run last and in that order, because each uses values set before it.
		/// </summary>
		public virtual void  doVisitRmcInfo()
		{
			if (mAsGpsComposit == null)
			{
				return ;
			}
			
			int iRmcLength = mAsGpsComposit.RmcArray_size();
			// データがなければ終了
			if (iRmcLength == 0)
			{
				return ;
			}
			
			if (mRmc == null)
			{
				// 初期化
				mRmc = mAsGpsComposit.RmcArray_get(0);
				mPreRmc = mAsGpsComposit.RmcArray_get(0);
				mRmcBest = mAsGpsComposit.RmcArray_get(0);
				mPreRmcBest = mAsGpsComposit.RmcArray_get(0);
			}
			
			mPreRmc.loadFromRandomAccessFile(mRmc.getIndex());
			mRmc.loadFromRandomAccessFile(iRmcLength - 1);
			mPecLength = (double) (getNearestPec(mWorkPec));
			// mChataringAvoid skips the crossing test for the fix after a crossing, whose segment
			// starts at the crossing's end fix, so one pass through a point counts once.
			if ((mPecLength >= 0) && (! mChataringAvoid))
			{
				mWorkPec.getCrossTime(mPreRmc, mRmc);
				
				int crossedPecIndex = mCrossedPecAry.size();
				if (mWorkPec.mCrossTimeMillis > 0)
				{
					// ポイントをクロスしている。
					mChataringAvoid = true;
					Pec p = new Pec();
					Pec.copy(mWorkPec, p);
					if (mGymkhanaStartPec != null)
					{
						// First crossing of a run stores the start and an empty goal slot; later
						// crossings overwrite the goal, so the lap runs from start to the latest
						// crossing.
						if (mGymkhanaStartPec.mCrossTimeMillis <= 0)
						{
							mCrossedPecAry.add(p);
							crossedPecIndex++;
							mCrossedPecAry.add(new Pec());
							crossedPecIndex++;
							Pec.copy(mWorkPec, mGymkhanaStartPec);
						}
						else
						{
							// ゴール情報を更新する
							Pec.copy(p, (Pec) mCrossedPecAry.get(mCrossedPecAry.size() - 1));
						}
					}
					else
					{
						mCrossedPecAry.add(p);
						crossedPecIndex++;
						// A new circuit lap restarts the best-lap comparison and its elapsed time.
						mBestTimeProgressOfs = - 1;
						mProgTime = 0;
					}
					
					// Lap time is the gap between the two newest entries. For example, 100000 ms
					// and 185500 ms give 85.5 s. In circuit mode, a new best lap starts at the
					// older crossing.
					if (crossedPecIndex > 1)
					{
						mLapTime = (double) ((((Pec) mCrossedPecAry.get(crossedPecIndex - 1)).mCrossTimeMillis - ((Pec) mCrossedPecAry.get(crossedPecIndex - 2)).mCrossTimeMillis) / 1000.0);
						if (mGymkhanaStartPec == null)
						{
							if ((mLapTime < mBestTime) || (mBestTime == - 1))
							{
								mBestTime = mLapTime;
								mBestTimeStartRmcIndex = ((Pec) mCrossedPecAry.get(crossedPecIndex - 2)).mCrossToIndex;
								mBestTimeGoalPecIndex = crossedPecIndex - 1;
							}
						}
					}
				}
				else
				{
					// Between crossings, progress is the time since the last crossing in circuit
					// mode. In gymkhana mode it counts from the run start, or is 0 before one.
					if (crossedPecIndex > 0)
					{
						double originTime;
						double destinationTime;
						if (mGymkhanaStartPec == null)
						{
							originTime = (double) (((Pec) mCrossedPecAry.get(crossedPecIndex - 1)).mCrossTimeMillis / 1000.0);
							destinationTime = (double) (mRmc.getGpsMillis() / 1000.0);
						}
						else
						{
							destinationTime = (double) (mRmc.getGpsMillis() / 1000.0);
							if (mGymkhanaStartPec.mCrossTimeMillis > 0)
							{
								originTime = (double) (mGymkhanaStartPec.mCrossTimeMillis / 1000.0);
							}
							else
							{
								originTime = destinationTime;
							}
						}
						
						mProgTime = (double) (destinationTime - originTime);
					}
				}
			}
			else
			{
				// Runs when no point was found or the previous call crossed, so detection is armed
				// again for the next fix.
				mChataringAvoid = false;
			}
			
			updateCompareData();
			updateIsDelay();
			resetIfStopForGymkhana();
		}
		
		/// <summary>
		/// Each part appears only when its value is positive. The difference shows + when behind
		/// the best lap and - when ahead, followed by the distance and both bearings.
		/// </summary>
		public virtual System.String getStatus()
		{
			System.String ret = "";
			if (mRmc != null)
			{
				ret += java.lang.String.format("RMC:%d %d / ", new System.Object[]{java.lang.Integer.valueOf(mRmc.m_timex10), java.lang.Short.valueOf(mRmc.m_SpdKmhx10)});
			}
			if (mPecLength > 0)
			{
				ret += java.lang.String.format("N.Pec: %.2f/ ", new System.Object[]{java.lang.Double.valueOf(mPecLength)});
			}
			if (mProgTime > 0)
			{
				ret += java.lang.String.format("prog: %.3f / ", new System.Object[]{java.lang.Double.valueOf(mProgTime)});
			}
			if (mLapTime > 0)
			{
				ret += java.lang.String.format("time: %.3f / ", new System.Object[]{java.lang.Double.valueOf(mLapTime)});
			}
			if (mCurToBestDiffLength > 0)
			{
				double depCur = (double) (FLSingleton.getDegBy2Point(mPreRmc, mRmc));
				double depBest = (double) (FLSingleton.getDegBy2Point(mPreRmcBest, mRmcBest));
				if (isDelay)
				{
					ret += java.lang.String.format("dif: +%.1f %.1f %.1f", new System.Object[]{java.lang.Double.valueOf(mCurToBestDiffLength), java.lang.Double.valueOf(depCur), java.lang.Double.valueOf(depBest)});
				}
				else
				{
					ret += java.lang.String.format("dif: -%.1f %.1f %.1f", new System.Object[]{java.lang.Double.valueOf(mCurToBestDiffLength), java.lang.Double.valueOf(depCur), java.lang.Double.valueOf(depBest)});
				}
			}
			return ret;
		}
	}
}
