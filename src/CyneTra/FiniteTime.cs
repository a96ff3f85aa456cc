/*
 * Countdown timer on Time.realtimeSinceStartup, so it ignores timeScale. Time is kept as a banked
 * amount plus the real time since the current running stretch began. Pause folds the stretch into
 * the bank, and Resume starts a new stretch. A negative limit means no limit, and Stop marks the
 * timer ended.
 */
using UnityEngine;

namespace CyneTra
{
    public class FiniteTime
    {
        /// <summary>
        /// Negative means unlimited; 0 means ended, as after Stop.
        /// </summary>
        protected float m_limitTime;
        protected float m_startTime;
        /// <summary>
        /// Time banked from earlier running stretches, capped at the limit.
        /// </summary>
        protected float m_runTime;
        protected bool m_isRunning;
        protected bool m_isPause = true;
        
        public float passTime
        {
            get
            {
                // Example: Start(10, 2) at real time 100, read at 105, gives 105 - 100 + 2 = 7
                // seconds passed.
                return Mathf.Min(m_limitTime, Time.realtimeSinceStartup - m_startTime + m_runTime);
            }
        }
        
        public float restTime
        {
            get
            {
                if(m_limitTime < 0)
                    return -1;

                if (m_isPause)
                    return m_limitTime - m_runTime;

                return m_limitTime - passTime;
            }
        }
        
        public bool isEnd
        {
            get
            {
                if (m_limitTime < 0)
                    return false;

                // Stop clears both, so a stopped timer always reads as ended.
                if (!m_isRunning || m_limitTime == 0)
                    return true;

                if (m_isPause)
                    return m_runTime >= m_limitTime;

                return progress >= 1;
            }
        }
        
        public bool isPause
        {
            get
            {
                return m_isPause;
            }
        }
        
        public bool isRunning
        {
            get
            {
                return m_isRunning;
            }
        }
        
        public float duration
        {
            get
            {
                return m_limitTime;
            }
        }
        
        public float progress
        {
            get
            {
                if (m_limitTime <= 0)
                    return 0;

                // Example: a limit of 10 with 3 seconds left gives 1 - 0.3 = 0.7.
                return Mathf.Min(1 - restTime / m_limitTime, 1);
            }
        }
        
        public virtual void Start(float limitTime, float runTime = 0, bool isPause = false)
        {
            m_limitTime = limitTime;
            m_runTime = Mathf.Min(limitTime, runTime);
            m_isPause = isPause;
            m_isRunning = true;
            // Started paused, no stretch has begun yet; Resume sets the start time later.
            m_startTime = m_isPause ? 0 : Time.realtimeSinceStartup;
        }
        
        public virtual void Pause()
        {
            if (!m_isPause)
            {
                m_isPause = true;
                m_runTime = Mathf.Min(m_limitTime, m_runTime + Time.realtimeSinceStartup - m_startTime);
            }
        }
        
        public virtual void Resume()
        {
            if (m_isPause)
            {
                m_isPause = false;
                m_startTime = Time.realtimeSinceStartup;
            }
        }
        
        public virtual void Reset(float runTime, bool isPause)
        {
            // Keeps the current duration and restarts only the run time and pause state.
            Start(m_limitTime, runTime, isPause);
        }
        
        public virtual void Stop()
        {
            m_isRunning = false;
            m_limitTime = 0;
        }
    }
}
