/*
 * Drives the board sounds while the player holds and drags over gems. It turns the board's match
 * preview, choose and cancel events into audio trigger posts and mixer snapshot fades. The first
 * preview of a hold plays the hold start and starts the element loop. Later previews in the same
 * hold play the new-cluster sound. Every preview picks an element snapshot from the gem and a size
 * snapshot from the match count. A cancel waits briefly on a coroutine so a new preview can take
 * over before the release plays, while a chosen match releases at once. m_pointerDown and
 * m_previewing are the state shared by these paths.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Audio;
namespace Audio
{
	public class AudioGemInputManager : MonoBehaviour
    {
        [Tooltip("How quickly the snapshots fade between each other")]
        public float ElementSnapshotTransitionTime = 0.3f;
        /// <summary>
        /// Fade time for the cluster-size snapshots, kept separate from the element fade time.
        /// </summary>
        public float ClusterSizeSnapshotTransitionTime = 0.03f;

        /// <summary>
        /// Inclusive upper bounds on match count for each size snapshot. CheckClusterSize tests
        /// them in ascending order, so they must rise from small to large.
        /// </summary>
        public int ClusterSizeSmall = 3;
        public int ClusterSizeMedium = 6;
        public int ClusterSizeLarge = 9;

        [Tooltip("How long to wait after moving off a gem before it's considered a canceled input")]
        public float WaitTimeBeforeStoppingLoop = 0.05f;

        /// <summary>
        /// Snapshots chosen by the gem's element; SnapshotLoopNone is faded to on release. An
        /// unassigned one is skipped with a debug log by TransitionToSnapshot.
        /// </summary>
        public AudioMixerSnapshot SnapshotLoopFire;
        public AudioMixerSnapshot SnapshotLoopWater;
        public AudioMixerSnapshot SnapshotLoopEarth;
        public AudioMixerSnapshot SnapshotLoopLight;
        public AudioMixerSnapshot SnapshotLoopDark;
        public AudioMixerSnapshot SnapshotLoopNone;

        /// <summary>
        /// Snapshots chosen by match count; SnapshotClusterSizeNone is faded to on release.
        /// </summary>
        public AudioMixerSnapshot SnapshotClusterSizeSmall;
        public AudioMixerSnapshot SnapshotClusterSizeMedium;
        public AudioMixerSnapshot SnapshotClusterSizeLarge;
        public AudioMixerSnapshot SnapshotClusterSizeMassive;
        public AudioMixerSnapshot SnapshotClusterSizeNone;

        /// <summary>
        /// Seconds counted by WaitBeforeStoppingLoop toward WaitTimeBeforeStoppingLoop.
        /// </summary>
        private float m_time = 0;

        /// <summary>
        /// Handle of the running release-wait coroutine, or null when none runs. It keeps
        /// CancelMatch from starting a second wait and lets MatchChosen stop the current one.
        /// </summary>
        private Coroutine m_waitingForLoopStop = null;

        private AudioTriggerManager m_audioTriggerManager;
        private AudioTriggerIDs m_audioTriggerIDs;

        private Board m_board;

        /// <summary>
        /// True from the first preview of a hold until mouse release or a chosen match. It decides
        /// whether a preview starts a hold or adds a cluster.
        /// </summary>
        private bool m_pointerDown = false;
        /// <summary>
        /// True between a preview and the next cancel or choice. The wait coroutine reads it to
        /// learn whether a new preview arrived.
        /// </summary>
        private bool m_previewing = false;

		/// <summary>
		/// Caches the trigger ID table and the scene's trigger manager, which every sound call
		/// below uses.
		/// </summary>
		void Start()
		{			
			m_audioTriggerIDs = AudioTriggerIDs.Instance;

			m_board = SceneSingleton<Board>.Instance;
			m_audioTriggerManager = SceneSingleton<AudioTriggerManager>.Instance;
		}

        /// <summary>
        /// Releasing mouse button 0 ends the hold and stops the element loop, whether or not a
        /// match was chosen or cancelled.
        /// </summary>
        void Update ()
        {
            if (Input.GetMouseButtonUp (0)) {
                m_pointerDown = false;
                ElementLoopEnd ();
            }
        }

        /// <summary>
        /// Subscribes to the board's three matching events. OnDisable removes the same handlers, so
        /// a disabled object gets no callbacks.
        /// </summary>
        void OnEnable()
        {
            SceneSingleton<Board>.Instance.Matching.MatchPreviewed += PreviewMatch;
            SceneSingleton<Board>.Instance.Matching.MatchChosen += MatchChosen;
			SceneSingleton<Board>.Instance.Matching.MatchCancelled += CancelMatch;
		}

        void OnDisable()
        {
            SceneSingleton<Board>.Instance.Matching.MatchPreviewed -= PreviewMatch;
            SceneSingleton<Board>.Instance.Matching.MatchChosen -= MatchChosen;
			SceneSingleton<Board>.Instance.Matching.MatchCancelled -= CancelMatch;
			// Unity stops the coroutine when the object is deactivated.
			m_waitingForLoopStop = null;
		}

		/// <summary>
		/// Trace: the first preview of a hold sees m_pointerDown false, runs TriggerStartMatch and
		/// sets the flag. A second preview in the same hold goes to TriggerNewCluster. The damage
		/// argument is not used.
		/// </summary>
		void PreviewMatch (Gem gem, List<Gem> matches, Gem powerGem, float damage)
        {
            m_previewing = true;

            if (!m_pointerDown) {
                TriggerStartMatch (gem, matches, powerGem);
            } else {
                TriggerNewCluster (gem, matches, powerGem);
            }

            m_pointerDown = true;
        }

        /// <summary>
        /// A cancel with no hold in progress has nothing to end, so the method returns early.
        /// </summary>
        private void CancelMatch(List<Gem> matches)
        {
            m_previewing = false;

            if(!m_pointerDown)
            {
                return;
            }

            // Resetting the count means a cancel that arrives while the coroutine is already
            // running extends the wait to a full WaitTimeBeforeStoppingLoop again.
            m_time = 0;
            // wait a time before canceling the end
            if(m_waitingForLoopStop == null)
            {
                m_waitingForLoopStop = StartCoroutine(WaitBeforeStoppingLoop());
            }
        }

        /// <summary>
        /// A chosen match stops any pending release wait, clears both flags and releases at once.
        /// This way the release sound plays once and not again from the coroutine.
        /// </summary>
        private void MatchChosen(List<Gem> matches)
        {
            if(m_waitingForLoopStop != null)
            {
                StopCoroutine(m_waitingForLoopStop);
            }

            m_waitingForLoopStop = null;

            m_previewing = false;

            m_pointerDown = false;

            TriggerMatchRelease();
        }

        /// <summary>
        /// Adds frame time until WaitTimeBeforeStoppingLoop is reached; with the default 0.05 s at
        /// 60 fps that is about three frames. A preview during the wait breaks the loop, and then
        /// the release is skipped so the hold continues.
        /// </summary>
        private IEnumerator WaitBeforeStoppingLoop()
        {
            while (m_time < WaitTimeBeforeStoppingLoop)
            {
                m_time += Time.deltaTime;

                if(m_previewing)
                {
                    break;
                }

                // Yielding 0 resumes on the next frame.
                yield return 0;
            }

            if(!m_previewing)
            {
                TriggerMatchRelease();
            }

            // Clearing the handle lets a later cancel start a new wait.
            m_waitingForLoopStop = null;
        }

        /// <summary>
        /// Plays the hold-start sound at the gem, the loop start and any power gem indicators, then
        /// sets both snapshots. Only this first-preview path starts the element loop.
        /// </summary>
        void TriggerStartMatch (Gem gem, List<Gem> matches, Gem powerGem)
        {
            m_audioTriggerManager.TriggerAudio (m_audioTriggerIDs.Board.HoldStart, gem.gameObject);
            m_audioTriggerManager.TriggerAudio (m_audioTriggerIDs.Board.HoldLoopStart);
            CheckForPowerGems (matches);

            CheckForPowerGemCreation (powerGem);

            CheckElement (gem);
            CheckClusterSize (matches);

            ElementLoopStart ();
        }

        /// <summary>
        /// Like TriggerStartMatch, but plays the new-cluster sound and leaves the already running
        /// element loop alone.
        /// </summary>
        void TriggerNewCluster (Gem gem, List<Gem> matches, Gem powerGem)
        {
            m_audioTriggerManager.TriggerAudio (m_audioTriggerIDs.Board.HoldNewCluster, gem.gameObject);
            m_audioTriggerManager.TriggerAudio (m_audioTriggerIDs.Board.HoldLoopStart);
            CheckForPowerGems(matches);

            CheckForPowerGemCreation (powerGem);

            CheckElement (gem);
            CheckClusterSize (matches);
        }

        /// <summary>
        /// Ends the hold loop and fades both snapshot groups back to their None states, each with
        /// its own fade time.
        /// </summary>
        void TriggerMatchRelease()
        {
            m_audioTriggerManager.TriggerAudio (m_audioTriggerIDs.Board.HoldLoopEnd);

            TransitionToSnapshot (SnapshotLoopNone, ElementSnapshotTransitionTime);
            TransitionToSnapshot (SnapshotClusterSizeNone, ClusterSizeSnapshotTransitionTime);
        }

        void ElementLoopStart ()
        {
            m_audioTriggerManager.TriggerAudio (m_audioTriggerIDs.Board.HoldElementLoopStart);
        }

        void ElementLoopEnd ()
        {
            m_audioTriggerManager.TriggerAudio (m_audioTriggerIDs.Board.HoldElementLoopEnd);
        }

        /// <summary>
        /// Trace with the defaults 3, 6 and 9: up to 3 matches give small, 4 to 6 medium, 7 to 9
        /// large, and 10 or more massive. An empty list counts as small.
        /// </summary>
        void CheckClusterSize (List<Gem> matches)
        {
            if (matches.Count <= ClusterSizeSmall) {
                TransitionToSnapshot (SnapshotClusterSizeSmall, ClusterSizeSnapshotTransitionTime);
                return;
            }

            if (matches.Count <= ClusterSizeMedium) {
                TransitionToSnapshot (SnapshotClusterSizeMedium, ClusterSizeSnapshotTransitionTime);
                return;
            }

            if (matches.Count <= ClusterSizeLarge) {
                TransitionToSnapshot (SnapshotClusterSizeLarge, ClusterSizeSnapshotTransitionTime);
                return;
            }

            TransitionToSnapshot (SnapshotClusterSizeMassive, ClusterSizeSnapshotTransitionTime);
        }

        /// <summary>
        /// An element outside the five listed leaves the previous element snapshot in place.
        /// </summary>
        void CheckElement (Gem gem)
        {
            switch (gem.Element.Identifier) {
            case Element.Type.Fire:
                {
                    TransitionToSnapshot (SnapshotLoopFire, ElementSnapshotTransitionTime);
                    break;
                }
            case Element.Type.Water:
                {
                    TransitionToSnapshot (SnapshotLoopWater, ElementSnapshotTransitionTime);
                    break;
                }
            case Element.Type.Earth:
                {
                    TransitionToSnapshot (SnapshotLoopEarth, ElementSnapshotTransitionTime);
                    break;
                }
            case Element.Type.Light:
                {
                    TransitionToSnapshot (SnapshotLoopLight, ElementSnapshotTransitionTime);
                    break;
                }
            case Element.Type.Dark:
                {
                    TransitionToSnapshot (SnapshotLoopDark, ElementSnapshotTransitionTime);
                    break;
                }
            default:
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Plays the indicator at each matched gem whose Block is a power gem, once per such gem.
        /// </summary>
        void CheckForPowerGems(List<Gem> matches)
        {
            for (var i = 0; i < matches.Count; ++i) {
                if (matches [i].Block is Blocks.PowerGem) {
                    m_audioTriggerManager.TriggerAudio (m_audioTriggerIDs.Board.HoldPowerGemIndicator, matches [i].gameObject);
                }
            }
        }

        void CheckForPowerGemCreation (Gem powerGem)
        {
            if (powerGem != null) {
            }
        }

        /// <summary>
        /// A missing snapshot only logs a debug message, so unassigned inspector fields do not stop
        /// the other sounds.
        /// </summary>
        void TransitionToSnapshot (AudioMixerSnapshot snapshot, float time)
        {
            if (snapshot != null) {
                snapshot.TransitionTo (time);
            } else {
                MelriLor.Core.Log.Debug ("No Snapshot Exists");
            }
        }
    }
}
