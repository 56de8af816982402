/*
 * Supplies the small NGUI helpers the game's screens are built from: pooled components, buttons
 * with click sounds, localized labels, sprite animators and a colour flash. UIComponents loads a
 * component's prefab from Resources once, asks ObjectPooling for an instance, and Despawn later
 * parks the object in a per-name queue under an inactive pool object. InstaFinderUtils maps a
 * hierarchy to "ObjectName_ComponentType" keys so screens can bind their fields by name. TinyLabel
 * turns tokens into text through LocalizationManager and colour types into colours through Colors,
 * keeping the label's alpha. The animators set sprite names from Update, frame by frame or on a
 * timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PRIDALIN.DQ2.Utils;
using UnityEngine;

namespace PRIDALIN.DQ2
{
    /// <summary>
    /// Base of every pooled Cmp* component. Subclasses return themselves to the pool in Destroy.
    /// </summary>
    public class TinyCmp : MonoBehaviour
    {
        /// <summary>
        /// Stops every coroutine started on this component, so a fade started through it cannot
        /// keep changing the object after it is handed back.
        /// </summary>
        public virtual void Destroy()
        {
            StopAllCoroutines();
        }

        /// <summary>
        /// Token labels are re-applied by UI for the whole hierarchy; subclasses rebuild their own
        /// texts.
        /// </summary>
        public virtual void LocalizationChanged(LocalizedLanguage newLanguage)
        {
        }
    }

    /// <summary>
    /// A page of ScreenGame: the character, classes and skills screens.
    /// </summary>
    public class UIInnerScreen : MonoBehaviour
    {
        public UIWidget main;
        public bool initialized;

        public virtual void Init()
        {
        }

        public virtual void Tick(float dt)
        {
        }

        public virtual void LocalizationChanged(LocalizedLanguage newLanguage)
        {
        }

        /// <summary>
        /// The base page reports no notifications; only an override can return true.
        /// </summary>
        public virtual bool CheckForNewNotifications()
        {
            return false;
        }
    }

    /// <summary>
    /// Receives NGUI's OnClick. The click callback runs first, then the subscribers with their
    /// sounds. A disabled button ignores clicks and shows its disabled sprite.
    /// </summary>
    public class TinyButton : MonoBehaviour
    {
        public Action clickCallback;
        /// <summary>
        /// Played just before clickCallback runs; when clickCallback is null the click plays no
        /// sound of its own, only the subscribers' sounds.
        /// </summary>
        public SoundFXType clickSound = SoundFXType.None;

        /// <summary>
        /// _subscribers and _subscriberSounds are parallel lists: Subscribe appends to both, so
        /// index i pairs a callback with its sound. There is no unsubscribe, and subscribing the
        /// same callback twice runs it twice per click.
        /// </summary>
        private readonly List<Action> _subscribers = new List<Action>();
        private readonly List<SoundFXType> _subscriberSounds = new List<SoundFXType>();
        private bool _enabled = true;
        private string _disabledSprite;
        /// <summary>
        /// The sprite that was showing when the button was last disabled; EnableButton(true) puts
        /// it back.
        /// </summary>
        private string _enabledSprite;

        public void Subscribe(Action callback, SoundFXType sound)
        {
            _subscribers.Add(callback);
            _subscriberSounds.Add(sound);
        }

        public void SetDisabledSprite(string spriteName)
        {
            _disabledSprite = spriteName;
        }

        /// <summary>
        /// Sprites swap only on a real change of state, so calling EnableButton(false) twice keeps
        /// the sprite saved by the first call instead of saving the disabled sprite over it.
        /// Without a UISprite or a disabled sprite only the flag changes, and clicks are still
        /// refused while disabled.
        /// </summary>
        public void EnableButton(bool enable)
        {
            UISprite sprite = GetComponent<UISprite>();
            if (sprite != null && !string.IsNullOrEmpty(_disabledSprite))
            {
                if (_enabled && !enable)
                {
                    _enabledSprite = sprite.spriteName;
                    sprite.spriteName = _disabledSprite;
                }
                else if (!_enabled && enable)
                {
                    sprite.spriteName = _enabledSprite;
                }
            }
            _enabled = enable;
        }

        /// <summary>
        /// Subscribers run in the order they subscribed, each with its own sound played just before
        /// it. A disabled button returns at once, so neither callbacks nor sounds run.
        /// </summary>
        private void OnClick()
        {
            if (!_enabled)
            {
                return;
            }
            if (clickCallback != null)
            {
                Audio.PlaySound(clickSound);
                clickCallback();
            }
            for (int i = 0; i < _subscribers.Count; i++)
            {
                Audio.PlaySound(_subscriberSounds[i]);
                _subscribers[i]();
            }
        }
    }

    /// <summary>
    /// Sits next to a UILabel: resolves a localization token into its text and maps colour types
    /// to label colours.
    /// </summary>
    public class TinyLabel : MonoBehaviour
    {
        /// <summary>
        /// Serialized so a token can be set in the editor; Awake and ApplyTokens resolve it, and
        /// the Token setter writes it too.
        /// </summary>
        [SerializeField]
        private string token;
        /// <summary>
        /// Kept only for the getter; the colour actually shown lives on the UILabel.
        /// </summary>
        private UILabelColorType _color;
        private UILabel _label;

        public UILabelStrokeType Stroke { get; set; }

        /// <summary>
        /// Looked up on first use and cached, so Token or Color can be set even before Awake has
        /// run.
        /// </summary>
        private UILabel Label
        {
            get
            {
                if (_label == null)
                {
                    _label = GetComponent<UILabel>();
                }
                return _label;
            }
        }

        public string Token
        {
            get { return token; }
            // A null or empty token clears the text instead of being looked up; any other value is
            // resolved in the current language, so assigning the same token again refreshes the
            // text after a language change.
            set
            {
                token = value;
                Label.text = string.IsNullOrEmpty(value) ? string.Empty : LocalizationManager.GetText(value);
            }
        }

        public UILabelColorType Color
        {
            get { return _color; }
            // Only the RGB comes from Colors; the alpha the label already has is kept, so
            // switching colour in the middle of a Fade does not jump the label back to opaque.
            set
            {
                _color = value;
                UnityEngine.Color color = Colors.GetLabelColor(value);
                color.a = Label.color.a;
                Label.color = color;
            }
        }

        /// <summary>
        /// An empty token leaves whatever text the label already has, so labels whose text is set
        /// from code are not blanked.
        /// </summary>
        private void Awake()
        {
            if (!string.IsNullOrEmpty(token))
            {
                Token = token;
            }
        }

        /// <summary>
        /// The coroutine runs on this component, so deactivating the GameObject or calling
        /// StopAllCoroutines on this label ends it early.
        /// </summary>
        public Coroutine Fade(float from, float to, float time)
        {
            return StartCoroutine(Coroutines.Fade(Label, from, to, time));
        }

        /// <summary>
        /// Re-resolves every token label under root, active or not.
        /// </summary>
        public static void ApplyTokens(GameObject root)
        {
            // Passing true includes inactive children, so pages that are hidden during a language
            // change show the new language when they open.
            TinyLabel[] labels = root.GetComponentsInChildren<TinyLabel>(true);
            for (int i = 0; i < labels.Length; i++)
            {
                if (!string.IsNullOrEmpty(labels[i].token))
                {
                    // Assigning the token to itself runs the setter, which looks the text up
                    // again.
                    labels[i].Token = labels[i].token;
                }
            }
        }
    }

    /// <summary>
    /// Plays a named UI animation on the sprite of its GameObject. One-shot animations call
    /// onAnimationFinished when they end; the others loop until stopped.
    /// </summary>
    public class TinyUIAnim : MonoBehaviour
    {
        /// <summary>
        /// Seconds of frame time counted down in Update before onAnimationFinished fires for a
        /// one-shot type.
        /// </summary>
        public const float ONE_SHOT_TIME = 0.5f;

        public Action onAnimationFinished;

        private float _timeLeft;

        /// <summary>
        /// Activates the GameObject first so Update runs; the sprite name is "anim_" plus the enum
        /// name, e.g. UIAnimationType.Spinner gives "anim_Spinner".
        /// </summary>
        public void PlayAnimation(UIAnimationType anim)
        {
            gameObject.SetActive(true);
            UISprite sprite = GetComponent<UISprite>();
            if (sprite != null)
            {
                sprite.spriteName = "anim_" + anim;
            }
            // Only these four types are one-shot and get ONE_SHOT_TIME; every other type gets 0,
            // the same value Stop sets, and keeps its sprite until hidden or replaced.
            bool oneShot = anim == UIAnimationType.ButtonFlash || anim == UIAnimationType.TrashPoof || anim == UIAnimationType.EquipFlash || anim == UIAnimationType.SkillUpgrade;
            _timeLeft = oneShot ? ONE_SHOT_TIME : 0f;
        }

        /// <summary>
        /// Clears the timer only: the sprite and the active state stay, which is why HideSpinner
        /// deactivates the object as well.
        /// </summary>
        public void Stop()
        {
            _timeLeft = 0f;
        }

        private void Update()
        {
            // _timeLeft is passed by ref to Game.DecrementTimer with the frame time; when that
            // returns true the callback runs, and SafeInvoke makes a null onAnimationFinished a
            // no-op.
            if (Game.DecrementTimer(ref _timeLeft, Time.deltaTime))
            {
                onAnimationFinished.SafeInvoke();
            }
        }
    }

    /// <summary>
    /// A sprite animation: the sprite names of its frames, shown at fps.
    /// </summary>
    [Serializable]
    public class UITinyAnimClip
    {
        /// <summary>
        /// Starts empty rather than null, so ShowFrame can read Length on a clip built in code.
        /// </summary>
        public string[] frames = new string[0];
        /// <summary>
        /// The frame index is floor(elapsed seconds × fps), so an fps of 0 holds the first frame.
        /// </summary>
        public float fps = 8f;
    }

    /// <summary>
    /// Plays UITinyAnimClips on the UISprite of its GameObject, by name or directly.
    /// </summary>
    public class UITinyAnimator : MonoBehaviour
    {
        /// <summary>
        /// Clips by name; AddClip with an existing name replaces the old clip.
        /// </summary>
        private readonly Dictionary<string, UITinyAnimClip> _clips = new Dictionary<string, UITinyAnimClip>();
        private UITinyAnimClip _clip;
        private bool _loop;
        private float _time;

        /// <summary>
        /// Only empties the name table; a clip already playing keeps going because _clip holds its
        /// own reference.
        /// </summary>
        public void ClearClips()
        {
            _clips.Clear();
        }

        public void AddClip(string name, UITinyAnimClip clip)
        {
            _clips[name] = clip;
        }

        /// <summary>
        /// Always loops. An unknown name leaves clip null and plays null, which blanks the sprite
        /// and stops playback.
        /// </summary>
        public void PlayAnimationName(string name, out UITinyAnimClip clip)
        {
            _clips.TryGetValue(name, out clip);
            PlayLoopAnim(clip);
        }

        public void PlayOneShotAnim(UITinyAnimClip clip)
        {
            Play(clip, false);
        }

        public void PlayLoopAnim(UITinyAnimClip clip)
        {
            Play(clip, true);
        }

        /// <summary>
        /// Restarts at time 0 and shows the first frame at once, so the new clip is visible on the
        /// same frame the call is made.
        /// </summary>
        private void Play(UITinyAnimClip clip, bool loop)
        {
            _clip = clip;
            _loop = loop;
            _time = 0f;
            ShowFrame();
        }

        private void Update()
        {
            // Once a non-looping clip has ended, ShowFrame has set _clip to null, so time stops
            // advancing here.
            if (_clip != null)
            {
                _time += Time.deltaTime;
                ShowFrame();
            }
        }

        private void ShowFrame()
        {
            // Looked up on every call; without a UISprite nothing is shown, though Update still
            // advances the time.
            UISprite sprite = GetComponent<UISprite>();
            if (sprite == null)
            {
                return;
            }
            if (_clip == null || _clip.frames.Length == 0)
            {
                sprite.spriteName = string.Empty;
                return;
            }
            // Example: fps 8 and 0.3 s elapsed gives floor(2.4) = 2, the third frame. For a
            // three-frame one-shot, 0.375 s gives frame 3, past the end, so the sprite is cleared
            // and playback ends; looping, frame 5 wraps to 5 % 3 = 2.
            int frame = Mathf.FloorToInt(_time * _clip.fps);
            if (frame >= _clip.frames.Length && !_loop)
            {
                sprite.spriteName = string.Empty;
                _clip = null;
                return;
            }
            sprite.spriteName = _clip.frames[frame % _clip.frames.Length];
        }
    }

    /// <summary>
    /// Plays one named clip on the sprite of its GameObject; a clip that does not loop calls
    /// onFinished after its duration.
    /// </summary>
    public class TinyAnimator : MonoBehaviour
    {
        public Action onFinished;

        private float _timeLeft;

        /// <summary>
        /// Sets the sprite name once; a looping clip gets a timer of 0 and a timed one its
        /// duration, which Update hands to Game.DecrementTimer before calling onFinished.
        /// </summary>
        public void Play(string spriteName, float duration, bool loop)
        {
            GetComponent<UISprite>().spriteName = spriteName;
            _timeLeft = loop ? 0f : duration;
        }

        private void Update()
        {
            if (Game.DecrementTimer(ref _timeLeft, Time.deltaTime))
            {
                onFinished.SafeInvoke();
            }
        }
    }

    /// <summary>
    /// The game's centring on a child, used by the skill tree.
    /// </summary>
    public class TinyCenterOnChild : UICenterOnChild
    {
    }

    /// <summary>
    /// Flashes the UISprite of its GameObject.
    /// </summary>
    public class TinySprite : MonoBehaviour
    {
        [Serializable]
        public class HighlightArgs
        {
            public float time = 0.3f;
            public AnimationCurve curve;
            public UnityEngine.Color color = UnityEngine.Color.white;
        }

        /// <summary>
        /// Unity cannot start a coroutine on an inactive GameObject, so the flash is skipped when
        /// the object is not active in the hierarchy.
        /// </summary>
        public void PlayHighlight(HighlightArgs args)
        {
            UISprite sprite = GetComponent<UISprite>();
            if (sprite != null && gameObject.activeInHierarchy)
            {
                StartCoroutine(HighlightCR(sprite, args));
            }
        }

        private IEnumerator HighlightCR(UISprite sprite, HighlightArgs args)
        {
            // The colour before the flash is captured here and put back after args.time seconds.
            UnityEngine.Color original = sprite.color;
            sprite.color = args.color;
            yield return new WaitForSeconds(args.time);
            sprite.color = original;
        }
    }

    /// <summary>
    /// Binds components to fields by name: each key is "GameObjectName_ComponentType", and
    /// "GameObjectName_T" for the Transform.
    /// </summary>
    public static class InstaFinderUtils
    {
        /// <summary>
        /// Includes the root and inactive children. Every Transform, RectTransform included, is
        /// keyed "_T"; other components by their runtime type name, so a UILabel on "Title" gives
        /// "Title_UILabel". When two objects share a name, the first component found keeps the key
        /// and later ones are dropped without a warning.
        /// </summary>
        public static void DicAll(GameObject root, out Dictionary<string, Component> dic)
        {
            dic = new Dictionary<string, Component>();
            Component[] components = root.GetComponentsInChildren<Component>(true);
            for (int i = 0; i < components.Length; i++)
            {
                Component cmp = components[i];
                string key = cmp.gameObject.name + "_" + (cmp is Transform ? "T" : cmp.GetType().Name);
                if (!dic.ContainsKey(key))
                {
                    dic.Add(key, cmp);
                }
            }
        }

        /// <summary>
        /// gameObjectId is the full key, e.g. "Title_UILabel"; cmpName only labels the warning. A
        /// missing key logs and returns null; a key holding another type returns null through the
        /// as cast without a warning.
        /// </summary>
        public static T SetField<T>(string cmpName, string gameObjectId, Dictionary<string, Component> dic) where T : Component
        {
            Component cmp;
            if (!dic.TryGetValue(gameObjectId, out cmp))
            {
                Debug.LogWarning("[InstaFinder] " + cmpName + ": " + gameObjectId + " not found");
            }
            return cmp as T;
        }
    }

    /// <summary>
    /// Spawns Cmp* components from their prefabs in Resources/Prefabs, through the pool.
    /// </summary>
    public static class UIComponents
    {
        /// <summary>
        /// prefab is passed by ref so the caller's field caches the Resources load and later calls
        /// skip it. cmpName is both the prefab's file name and the pool name, so Despawn must be
        /// given the same name for the instance to be reused.
        /// </summary>
        public static T ObjFromPrefab<T>(ref GameObject prefab, string cmpName, Transform parent) where T : TinyCmp
        {
            if (prefab == null)
            {
                prefab = Resources.Load<GameObject>("Prefabs/" + cmpName);
            }
            GameObject go = ObjectPooling.Spawn(prefab, cmpName, parent);
            T cmp = go.GetComponent<T>();
            // A generic component (CmpPage<T>) cannot be named in a prefab file, so it is added
            // to the spawned object instead.
            if (cmp == null)
            {
                cmp = go.AddComponent<T>();
            }
            return cmp;
        }

        /// <summary>
        /// Unity's bool test skips null and already destroyed entries; the list is cleared in every
        /// case, so it keeps no references to handed-back components.
        /// </summary>
        public static void CleanupTinyCmpList<T>(List<T> list) where T : TinyCmp
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i])
                {
                    list[i].Destroy();
                }
            }
            list.Clear();
        }

        public static void ShowSpinner(TinyUIAnim spinner)
        {
            // PlayAnimation also reactivates the spinner's GameObject, undoing HideSpinner.
            spinner.PlayAnimation(UIAnimationType.Spinner);
        }

        public static void HideSpinner(TinyUIAnim spinner)
        {
            spinner.Stop();
            spinner.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Despawned components wait, inactive, under one pool object until a Spawn of the same name
    /// takes them again, first despawned first taken, so a rebuilt list gets its objects back in order.
    /// </summary>
    public static class ObjectPooling
    {
        /// <summary>
        /// One queue per component name; a queue can hold objects destroyed since they were
        /// despawned, which Spawn skips.
        /// </summary>
        private static readonly Dictionary<string, Queue<GameObject>> _pool = new Dictionary<string, Queue<GameObject>>();
        /// <summary>
        /// Inactive parent of every pooled object, so parked objects stop updating without their
        /// own active flag being touched.
        /// </summary>
        private static GameObject _poolRoot;

        /// <summary>
        /// Reused objects are renamed to cmpName, reparented keeping their local values, moved to
        /// local zero and reactivated; fresh ones come from Instantiate, which gives them Unity's
        /// "(Clone)" name.
        /// </summary>
        public static GameObject Spawn(GameObject prefab, string cmpName, Transform parent)
        {
            Queue<GameObject> queue;
            if (_pool.TryGetValue(cmpName, out queue))
            {
                while (queue.Count > 0)
                {
                    GameObject pooled = queue.Dequeue();
                    // Destroyed objects compare false and are discarded, so the loop moves on to
                    // the next queued one.
                    if (pooled)
                    {
                        pooled.name = cmpName;
                        pooled.transform.SetParent(parent, false);
                        pooled.transform.localPosition = Vector3.zero;
                        pooled.SetActive(true);
                        return pooled;
                    }
                }
            }
            return UnityEngine.Object.Instantiate(prefab, parent);
        }

        public static void Despawn(TinyCmp cmp, string cmpName)
        {
            // When the pool root is missing, including after it was destroyed, all queues are
            // emptied first, since the objects they held were its children.
            if (!_poolRoot)
            {
                _pool.Clear();
                _poolRoot = new GameObject("Pool");
                _poolRoot.SetActive(false);
            }
            Queue<GameObject> queue;
            if (!_pool.TryGetValue(cmpName, out queue))
            {
                queue = new Queue<GameObject>();
                _pool.Add(cmpName, queue);
            }
            // Passing false keeps local position, rotation and scale as they are; Spawn resets the
            // position when the object is taken again.
            cmp.transform.SetParent(_poolRoot.transform, false);
            queue.Enqueue(cmp.gameObject);
        }
    }

    /// <summary>
    /// Shared colour constants and the mapping from UILabelColorType to label colours.
    /// </summary>
    public static class Colors
    {
        public static readonly Color NORMAL_COLOR = Color.white;
        public static readonly Color DISABLED_COLOR = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static readonly Color BIGTIME_DISABLED_COLOR = new Color(0.2f, 0.2f, 0.2f, 1f);

        /// <summary>
        /// Any type not listed, UILabelColorType.White among them, gives white. The three-argument
        /// colours have alpha 1, which TinyLabel replaces with the label's own alpha.
        /// </summary>
        public static Color GetLabelColor(UILabelColorType type)
        {
            switch (type)
            {
                case UILabelColorType.LightBlue: return new Color(0.5f, 0.8f, 1f);
                case UILabelColorType.GreyLight: return new Color(0.7f, 0.7f, 0.7f);
                case UILabelColorType.Orange: return new Color(1f, 0.6f, 0.2f);
                case UILabelColorType.Yellow: return new Color(1f, 0.9f, 0.3f);
                case UILabelColorType.DisabledGrey: return new Color(0.45f, 0.45f, 0.45f);
                case UILabelColorType.Red: return new Color(0.9f, 0.25f, 0.2f);
                case UILabelColorType.Gold: return new Color(1f, 0.75f, 0.1f);
                case UILabelColorType.Green: return new Color(0.4f, 0.9f, 0.4f);
                case UILabelColorType.Purple: return new Color(0.7f, 0.4f, 1f);
                default: return Color.white;
            }
        }
    }
}
