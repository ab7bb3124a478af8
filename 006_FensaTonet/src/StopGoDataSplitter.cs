/*
 * Splits a log's RMC records into runs and hands each finished run to WorldSingleton. Each run is
 * a CarStatusArray holding start and end indexes into the reader's list. visit walks the records
 * once, opening a run with createInstance and closing it with fixInstance; m_tmpCarStatusArray
 * holds the open run between those calls, and the world's list view is refreshed at the end.
 */
using System;

namespace FensaTo.net
{
    class StopGoDataSplitter : Dp3LogfileDataSplitter
    {
        private const int ST_START = 1;
        private const int ST_END = 0;
        /// <summary>
        /// The run being built; createInstance sets it and fixInstance resets it to null once the
        /// world has it.
        /// </summary>
        private CarStatusArray m_tmpCarStatusArray;

        public override void visit(Dp3BinFileReader data)
        {
            int reader_size=data.m_RmcArrayList.Count;
            Dp3Rmc current_rmc;
            Dp3Rmc prior_rmc;
            int state = ST_END;
            if (reader_size > 0)
            {
                // Seeding prior_rmc with the first record gives that record a zero gap, so it
                // never counts as a break.
                prior_rmc = (Dp3Rmc)(data.m_RmcArrayList[0]);
            }
            else
            {
                prior_rmc = new Dp3Rmc();
            }
            bool last_rmc_is_stopping_spd = false;

            int i = 0;
            int last_index = 0;
            float spd;
            double time_duration;
            try
            {
                 for (i = 0; i < reader_size; i++)
                 {
                    current_rmc = (Dp3Rmc)(data.m_RmcArrayList[i]);
                    spd = current_rmc.getSpdKmh();
                    // Records under 0.5 km/h are skipped entirely and never become prior_rmc, so
                    // each gap is measured between moving records only.
                    if (spd >= 0.5)
                    {
                        time_duration = current_rmc.getUnixTimeSec() - prior_rmc.getUnixTimeSec();
                        // Example: kept records at 100 s and 103 s with speeds 20 and 5 km/h give
                        // a 3 s gap with one side under 10, so the run closes at the 100 s record.
                        // The 103 s record opens no run, but a following record within one second
                        // of it does. A long gap with both speeds at 10 or more keeps the run
                        // going.
                        if (time_duration > 1d
                            && (current_rmc.getSpdKmh() < 10f || prior_rmc.getSpdKmh() < 10f))
                        {
                            if (state == ST_START)
                            {
                                fixInstance(last_index);
                                state = ST_END;
                                if (spd == 0) last_rmc_is_stopping_spd = true;
                            }
                            // 体験可能性最小になる時間を超えて、
                            // かつ、直前か、直後に停車していることによって
                            // 体験機会が切れていることが確認できているので、
                            // 新オブジェクト生成しない。
                        }
                        else
                        {
                            if (state == ST_END)
                            {
                                // 停止中スタート
                                if (spd == 0)
                                {
                                    last_rmc_is_stopping_spd = true;
                                }
                                else
                                {
                                    if (last_rmc_is_stopping_spd == true)
                                    {
                                        state = ST_START;
                                        createInstance(i-1,data);
                                        append(i);
                                        last_index = i;
                                        last_rmc_is_stopping_spd = false;
                                    }
                                    else
                                    {
                                        state = ST_START;
                                        createInstance(i,data);
                                        last_index = i;
                                    }
                                    
                                }
                            }
                            else
                            {
                                // Extending only moves last_index, which becomes the run's end
                                // index when it is fixed.
                                append(i);
                                last_index = i;
                            }
                        }
                        prior_rmc = current_rmc;
                    }
                }
            }
            catch (Exception)
            {
            }
            if (state == ST_START)
            {
                fixInstance(last_index);
                state = ST_END;
            }

            WorldSingleton world_single = WorldSingleton.getInstance();
            world_single.updateListView();
        }

        private void createInstance(int index,Dp3BinFileReader data)
        {
            m_tmpCarStatusArray = new CarStatusArray(data);
            m_tmpCarStatusArray.setStartIndex(index);
        }
        private void append(int index)
        {
        }
        /// <summary>
        /// Needs createInstance to have run first; closes the open run at index, passes it to
        /// WorldSingleton and clears the field.
        /// </summary>
        private void fixInstance(int index)
        {
            m_tmpCarStatusArray.setEndIndex(index);
            WorldSingleton world_single = WorldSingleton.getInstance();

            world_single.appendCarStatusArray(m_tmpCarStatusArray);

            m_tmpCarStatusArray = null;
        }
    }
}
