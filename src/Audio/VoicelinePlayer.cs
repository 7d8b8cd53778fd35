/*
 * Plays voice-line files from StreamingAssets through an FMOD Studio event whose programmer
 * instrument is fed an in-memory sound. PlayClip normalises the path and plays at once when the
 * bytes are cached. Otherwise it queues the 3D attributes and event per path and starts one load
 * coroutine per path; LoadClip caches the bytes and drains that queue. Each playback builds its
 * own FMOD Sound and passes it to the instance through a GCHandle stored as user data. The shared
 * static callback hands the sound to the programmer instrument and releases the sound and the
 * handle when the event is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using AOT;
using FMOD;
using FMODUnity;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;
using EVENT_CALLBACK = FMOD.Studio.EVENT_CALLBACK;
using EVENT_CALLBACK_TYPE = FMOD.Studio.EVENT_CALLBACK_TYPE;
using EventInstance = FMOD.Studio.EventInstance;
using PROGRAMMER_SOUND_PROPERTIES = FMOD.Studio.PROGRAMMER_SOUND_PROPERTIES;
using RESULT = FMOD.RESULT;

namespace Bralezo.Scripts.Audio
{
    public class VoicelinePlayer : MonoBehaviour
    {
        [SerializeField][HideInInspector] private string _relativeClipPath;
        [SerializeField] private EventReference _voiceLineEvent;

        // This callback is safe to share across instances because FMOD supplies the event instance each time.
        private static readonly EVENT_CALLBACK Callback = ProgrammerSoundCallback;
        /// <summary>
        /// Loaded file bytes by normalised path; the code here never removes entries.
        /// </summary>
        private readonly Dictionary<string, byte[]> _clipDataByPath = new();
        /// <summary>
        /// A key is present only while plays for that path wait for its bytes.
        /// </summary>
        private readonly Dictionary<string, Queue<PendingPlay>> _pendingPlaysByPath = new();
        /// <summary>
        /// Paths with a load coroutine in flight, which keeps each path to one coroutine.
        /// </summary>
        private readonly HashSet<string> _loadingPaths = new();

        protected EventReference VoiceLineEvent => _voiceLineEvent;
        protected bool HasPendingVoiceLines => _pendingPlaysByPath.Count > 0;

        private void OnEnable()
        {
            // Restarts loads for paths whose queued plays were left waiting when the object was deactivated.
            foreach (string relativeClipPath in _pendingPlaysByPath.Keys)
            {
                // Add returns false for a path already loading, so no second coroutine starts.
                if (_loadingPaths.Add(relativeClipPath))
                {
                    StartCoroutine(LoadClip(relativeClipPath));
                }
            }
        }

        private void OnDisable()
        {
            // Deactivating the object stops its coroutines, so no load is still in progress;
            // disabling only the component leaves them running.
            if (!gameObject.activeInHierarchy)
            {
                // The cleared paths let OnEnable start fresh loads for the queues still waiting.
                _loadingPaths.Clear();
            }
        }

        protected void CancelPendingVoiceLines()
        {
            // A load already running still caches its bytes, but on finishing it finds no queue
            // and plays nothing.
            _pendingPlaysByPath.Clear();
        }
        
        public virtual void Play()
        {
            PlayClip(_relativeClipPath);
        }

        protected void PlayClip(string relativeClipPath)
        {
            PlayClip(relativeClipPath, RuntimeUtils.To3DAttributes(transform));
        }
        
        protected void PlayClip(string relativeClipPath, EventReference voiceLineEvent) {
            PlayClip(relativeClipPath, RuntimeUtils.To3DAttributes(transform), voiceLineEvent);
        }
        
        protected void PlayClip(string relativeClipPath, Vector3 position)
        {
            PlayClip(relativeClipPath, RuntimeUtils.To3DAttributes(position));
        }
        
        protected void PlayClip(string relativeClipPath, Vector3 position, EventReference voiceLineEvent)
        {
            PlayClip(relativeClipPath, RuntimeUtils.To3DAttributes(position), voiceLineEvent);
        }

        private void PlayClip(string relativeClipPath, ATTRIBUTES_3D attributes)
        {
            PlayClip(relativeClipPath, attributes, _voiceLineEvent);
        }
        
        private void PlayClip(string relativeClipPath, ATTRIBUTES_3D attributes, EventReference voiceLineEvent)
        {
            if (string.IsNullOrWhiteSpace(relativeClipPath))
            {
                Debug.LogError("No StreamingAssets voice-line path has been assigned.", this);
                return;
            }

            // For example, "\VO\intro.wav" becomes "VO/intro.wav", so different spellings share
            // one cache entry and one queue.
            relativeClipPath = relativeClipPath.TrimStart('/', '\\').Replace('\\', '/');
            if (_clipDataByPath.TryGetValue(relativeClipPath, out byte[] clipData))
            {
                PlayLoadedClip(relativeClipPath, clipData, attributes, voiceLineEvent);
                return;
            }

            if (!_pendingPlaysByPath.TryGetValue(relativeClipPath, out Queue<PendingPlay> pendingPlays))
            {
                pendingPlays = new Queue<PendingPlay>();
                _pendingPlaysByPath[relativeClipPath] = pendingPlays;
            }
            
            // Every call queues its own play, even during a load, and all of them play in call
            // order once the bytes arrive.
            pendingPlays.Enqueue(new PendingPlay(attributes, voiceLineEvent));

            if (_loadingPaths.Add(relativeClipPath))
            {
                StartCoroutine(LoadClip(relativeClipPath));
            }
        }

        private IEnumerator LoadClip(string relativeClipPath)
        {
            string clipUri = GetStreamingAssetUri(relativeClipPath);
            using (UnityWebRequest request = UnityWebRequest.Get(clipUri))
            {
                yield return request.SendWebRequest();

                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError($"Could not load voice line '{relativeClipPath}': {request.error}", this);
                    // A failed load drops the waiting plays; since nothing is cached, the next
                    // PlayClip for this path tries again.
                    _pendingPlaysByPath.Remove(relativeClipPath);
                    _loadingPaths.Remove(relativeClipPath);
                    yield break;
                }

                byte[] clipData = request.downloadHandler.data;
                if (clipData == null || clipData.Length == 0)
                {
                    Debug.LogError($"Voice-line file '{relativeClipPath}' was empty.", this);
                    _pendingPlaysByPath.Remove(relativeClipPath);
                    _loadingPaths.Remove(relativeClipPath);
                    yield break;
                }

                _clipDataByPath[relativeClipPath] = clipData;
            }

            _loadingPaths.Remove(relativeClipPath);

            if (!_pendingPlaysByPath.TryGetValue(relativeClipPath, out Queue<PendingPlay> pendingPlays))
            {
                yield break;
            }

            // The queue is removed before draining; the bytes are already cached, so later calls
            // play directly instead of joining it.
            _pendingPlaysByPath.Remove(relativeClipPath);
            while (pendingPlays.Count > 0)
            {
                PendingPlay pendingPlay = pendingPlays.Dequeue();
                PlayLoadedClip(relativeClipPath, _clipDataByPath[relativeClipPath], pendingPlay.Attributes,
                    pendingPlay.VoiceLineEvent);
            }
        }

        private static string GetStreamingAssetUri(string relativePath)
        {
            // Joins the StreamingAssets folder and the relative path with a single slash, then
            // turns the result into an absolute URI for UnityWebRequest.
            return new Uri(Application.streamingAssetsPath.TrimEnd('/', '\\') + "/" +
                           relativePath.TrimStart('/', '\\').Replace('\\', '/')).AbsoluteUri;
        }

        private void PlayLoadedClip(string relativeClipPath, byte[] clipData, ATTRIBUTES_3D attributes,
            EventReference voiceLineEvent)
        {
            string clipName = Path.GetFileName(relativeClipPath);

            // A new Sound is built per play, so overlapping plays of one clip each own, and
            // release, their own sound.
            RESULT result = CreateSound(clipData, out Sound sound);
            if (result != RESULT.OK)
            {
                Debug.LogError($"FMOD could not create voice-line sound '{clipName}': {result}.", this);
                return;
            }

            EventInstance instance = RuntimeManager.CreateInstance(voiceLineEvent);
            if (!instance.isValid())
            {
                sound.release();
                Debug.LogError("FMOD could not create the voice-line event instance.", this);
                return;
            }

            var context = new ProgrammerSoundContext { Sound = sound };
            // The GCHandle keeps the context alive while the only reference to it is the native
            // user-data pointer.
            GCHandle contextHandle = GCHandle.Alloc(context);
            result = instance.setUserData(GCHandle.ToIntPtr(contextHandle));
            // Each step runs only if the previous one succeeded, so the first failure reaches the
            // cleanup below.
            if (result == RESULT.OK)
            {
                result = instance.setCallback(Callback,
                    EVENT_CALLBACK_TYPE.DESTROYED | EVENT_CALLBACK_TYPE.CREATE_PROGRAMMER_SOUND |
                    EVENT_CALLBACK_TYPE.DESTROY_PROGRAMMER_SOUND);
            }

            if (result == RESULT.OK)
            {
                result = instance.set3DAttributes(attributes);
            }

            if (result == RESULT.OK)
            {
                Vector3 position = new(attributes.position.x, attributes.position.y, attributes.position.z);
                // The hook's own outcome is not checked; only the FMOD results gate start().
                PrepareEventInstance(instance, position, voiceLineEvent);
            }

            if (result == RESULT.OK)
            {
                result = instance.start();
            }

            if (result != RESULT.OK)
            {
                // Clearing user data before release makes the callback find a zero pointer and
                // return early, so it never touches the handle freed here.
                instance.setUserData(IntPtr.Zero);
                instance.release();
                sound.release();
                context.SoundReleased = true;
                contextHandle.Free();
                Debug.LogError($"FMOD could not start voice line '{clipName}': {result}.", this);
                return;
            }

            // The event has a reference after start() succeeds. The user-data handle stays allocated until
            // FMOD reports event destruction, regardless of whether playback reached the release envelope.
            instance.release();
        }

        /// <summary>
        /// Subclass hook called after 3D attributes are set and before start(); it does nothing by
        /// default.
        /// </summary>
        protected virtual void PrepareEventInstance(EventInstance instance, Vector3 position, EventReference voiceLineEvent)
        {
            
        }

        private static RESULT CreateSound(byte[] clipData, out Sound sound)
        {
            // OPENMEMORY reads the sound from the byte array, so exinfo must give its length;
            // CREATESAMPLE decodes the whole clip into memory at creation.
            CREATESOUNDEXINFO exinfo = new()
            {
                cbsize = Marshal.SizeOf<CREATESOUNDEXINFO>(),
                length = (uint)clipData.Length
            };

            return RuntimeManager.CoreSystem.createSound(
                clipData,
                MODE.OPENMEMORY | MODE.CREATESAMPLE,
                ref exinfo,
                out sound);
        }

        /// <summary>
        /// One queued request: where to play it and which event to use, recorded when PlayClip was
        /// called.
        /// </summary>
        private readonly struct PendingPlay
        {
            public readonly ATTRIBUTES_3D Attributes;
            public readonly EventReference VoiceLineEvent;

            public PendingPlay(ATTRIBUTES_3D attributes, EventReference voiceLineEvent)
            {
                Attributes = attributes;
                VoiceLineEvent = voiceLineEvent;
            }
        }
        
        [MonoPInvokeCallback(typeof(EVENT_CALLBACK))]
        private static RESULT ProgrammerSoundCallback(EVENT_CALLBACK_TYPE type, IntPtr instancePointer,
            IntPtr parameterPointer)
        {
            // The callback is static and shared, so the instance and its context come from the
            // native pointers FMOD passes in.
            var instance = new EventInstance(instancePointer);
            RESULT result = instance.getUserData(out IntPtr userDataPointer);
            // A zero user-data pointer means there is no context to use, as after the failure
            // cleanup, so the callback does nothing.
            if (result != RESULT.OK || userDataPointer == IntPtr.Zero)
            {
                return result;
            }

            GCHandle contextHandle = GCHandle.FromIntPtr(userDataPointer);
            // Anything other than a ProgrammerSoundContext behind the handle is refused.
            if (contextHandle.Target is not ProgrammerSoundContext context)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            if (type == EVENT_CALLBACK_TYPE.CREATE_PROGRAMMER_SOUND)
            {
                var properties =
                    Marshal.PtrToStructure<PROGRAMMER_SOUND_PROPERTIES>(parameterPointer);
                // A subsound index of -1 tells FMOD to play the sound itself rather than one of
                // its subsounds.
                properties.sound = context.Sound.handle;
                properties.subsoundIndex = -1;
                Marshal.StructureToPtr(properties, parameterPointer, false);
            }
            else if (type == EVENT_CALLBACK_TYPE.DESTROY_PROGRAMMER_SOUND)
            {
                // The sound may already be released by the time DESTROYED arrives, so both paths
                // use the guarded ReleaseSound; the handle is freed only on DESTROYED.
                ReleaseSound(context);
            }
            else if (type == EVENT_CALLBACK_TYPE.DESTROYED)
            {
                ReleaseSound(context);
                contextHandle.Free();
            }

            return RESULT.OK;
        }

        private static void ReleaseSound(ProgrammerSoundContext context)
        {
            // The flag makes release happen once, whichever of the callbacks or the start-failure
            // path gets there first.
            if (context.SoundReleased)
            {
                return;
            }

            context.Sound.release();
            context.SoundReleased = true;
        }

        /// <summary>
        /// A class rather than a struct, so the SoundReleased flag set through one reference is
        /// seen by every holder of the handle.
        /// </summary>
        private sealed class ProgrammerSoundContext
        {
            public Sound Sound;
            public bool SoundReleased;
        }
    }
}
