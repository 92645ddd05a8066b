/*
 * Darkens the view with a colored quad whose alpha follows amount plus fadeAdd, optionally shaped
 * by a curve, and lowers an audio mixer parameter along with it. Fades are DOTween tweens that
 * move amount toward 0 (clear) or 1 (fully covered), and isFading stays set until the tween's
 * completion callback. Start builds the material, renderer and quad that Update then writes to
 * every frame, so Update depends on Start having run. The static active field points at the
 * instance most recently enabled, created first, or found on the main camera.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;
using System;
using DG.Tweening;

namespace Mibeza.Utility
{
	public class ScreenFade : ScriptTarget
	{
		#region Parameters
		[SerializeField] Color color = new Color(0.0f, 0.0f, 0.0f, 1.0f);
		/// <summary>
		/// Assigned to the material every frame; higher queues draw later, so 5000 puts the overlay
		/// after ordinary geometry.
		/// </summary>
		[SerializeField] int renderQueue = 5000;

		[Header("Automatic")]
		[SerializeField] bool fadeOnStart = true;
		[SerializeField] float fadeTime = 2;

		/// <summary>
		/// 0 leaves the view clear and 1 covers it fully, before the curve is applied.
		/// </summary>
		[Range(0f, 1f)]
		[SerializeField] float amount;
		[SerializeField] AnimationCurve curve;

		[Header("Audio")]
		[Tooltip("Add a mixer if you want it to audio dip the audio as you fade. Otherwise leave blank")]
		[SerializeField] AudioMixer audioMixer;
		[SerializeField] string audioParam = "Master";
		#endregion

		#region Members
		bool isFading;
		
		bool affectAudio = true;
		
		public bool allowFadeManipulation;
		
		MeshRenderer fadeRenderer;
		MeshFilter fadeMesh;
		Material fadeMaterial;
		Camera camera;

		public static ScreenFade active;
		#endregion

		#region Properties
		public float Amount
		{
			get { return amount; }
			set { amount = value; }
		}

		public static ScreenFade Active
		{
			get { return active; }
		}

		public bool Fading
		{
			get { return isFading; }
		}

		public bool AffectAudio { get => affectAudio; set => affectAudio = value; }
		#endregion

		void OnEnable()
		{
			active = this;
		}
		public void OnDisable()
		{ }
		#region Initialization / Destruction
		void Awake()
		{
			if (active == null)
			{
				active = this;
			}
			
			// The mixer starts silent at -80 dB; Update raises it as the fade clears, but only
			// while affectAudio is on.
			if (audioMixer != null) audioMixer.SetFloat(audioParam, -80);
			
			// Starting fully covered lets the FadeIn in Start reveal the scene over fadeTime.
			if (fadeOnStart)
				amount = 1f;
		}

		void Start()
		{
			fadeAdd = 0f;
			// The material belongs to this component and is destroyed in OnDestroy.
			fadeMaterial = new Material(Shader.Find("Mibeza/ScreenOverlay"));

			//Mesh preparation
			fadeMesh = gameObject.AddComponent<MeshFilter>();
			fadeRenderer = gameObject.AddComponent<MeshRenderer>();

			//Mesh Quad generation
			var mesh = new Mesh();
			fadeMesh.mesh = mesh;
			var vertices = new Vector3[4];
			// The quad spans -2 to 2 in x and y at z = 1, so when this object is a camera it sits
			// one unit ahead along the view direction.
			var size = 2f;
			var size2 = 2f;
			var distance = 1f;

			//A quad perpendicular to the origin with distance as the distance away from the origin
			vertices[0] = new Vector3(-size, -size2, distance);
			vertices[1] = new Vector3(size, -size2, distance);
			vertices[2] = new Vector3(-size, size2, distance);
			vertices[3] = new Vector3(size, size2, distance);

			mesh.vertices = vertices;

			//Counter clockwise for normals to the inside of the cube
			var triangles = new int[6];
			// Seen from the origin looking along +z, both triangles (0,2,1) and (2,3,1) wind
			// clockwise, the side Unity draws as the front.
			triangles[0] = 0;
			triangles[1] = 2;
			triangles[2] = 1;
			triangles[3] = 2;
			triangles[4] = 3;
			triangles[5] = 1;

			mesh.triangles = triangles;

			var normals = new Vector3[4];
			// The normals point back toward the origin, where the viewer is.
			normals[0] = -Vector3.forward;
			normals[1] = -Vector3.forward;
			normals[2] = -Vector3.forward;
			normals[3] = -Vector3.forward;
			mesh.normals = normals;

			var texcoords = new Vector2[4];
			texcoords[0] = new Vector2(0.0f, 0.0f);
			texcoords[1] = new Vector2(1.0f, 0.0f);
			texcoords[2] = new Vector2(0.0f, 1.0f);
			texcoords[3] = new Vector2(1.0f, 1.0f);

			mesh.uv = texcoords;

			// Script initialization
			if (fadeOnStart)
			{
				FadeIn(fadeTime);
			}
		}

		void OnDestroy()
		{
			if (fadeRenderer != null)
				Destroy(fadeRenderer);

			if (fadeMaterial != null)
				Destroy(fadeMaterial);

			if (fadeMesh != null)
				Destroy(fadeMesh);
		}
		#endregion

		public void FadeIn(float duration = 0.5f, Action onComplete = null, bool affectAudio = true)
		{
			this.affectAudio = affectAudio;
			
			isFading = true;
			// The tween starts from the current amount, so a fade begun mid-way continues from
			// there but still takes the full duration.
			DG.Tweening.DOTween.To(() => amount, (x) => { amount = x; }, 0f, duration)
				.OnComplete(() =>
				{
					// Snaps to the exact end value and clears isFading before the caller's
					// callback runs.
					amount = 0f;
					isFading = false;
					onComplete?.Invoke();
				});
		}

		public void FadeOut(float duration = 0.5f, Action onComplete = null, bool affectAudio = true)
		{
			this.affectAudio = affectAudio;
			
			isFading = true;
			DG.Tweening.DOTween.To(() => amount, (x) => { amount = x; }, 1f, duration)
				.OnComplete(() =>
				{
					amount = 1f;
					isFading = false;
					onComplete?.Invoke();
				});
		}
		
		public void FadeIn_PF(float duration = 0.5f, Action onComplete = null, bool affectAudio = true)
		{
			this.affectAudio = affectAudio;
			
			isFading = true;
			DG.Tweening.DOTween.To(() => amount, (x) => { amount = x; }, 0f, duration)
				.OnComplete(() =>
				{
					amount = 0f;
					isFading = false;
					onComplete?.Invoke();
				}).SetUpdate(true);
		}

		public void FadeOut_PF(float duration = 0.5f, Action onComplete = null, bool affectAudio = true)
		{
			this.affectAudio = affectAudio;
			
			isFading = true;
			DG.Tweening.DOTween.To(() => amount, (x) => { amount = x; }, 1f, duration)
				.OnComplete(() =>
				{
					amount = 1f;
					isFading = false;
					onComplete?.Invoke();
				}).SetUpdate(true);
		}

		public void SetColor(Color color)
		{
			this.color = color;
		}
		
		/// <summary>
		/// Convenience method to wait for fading in to complete. (_amount)
		/// </summary>
		public IEnumerator FadeInCR(float fadeTime = 0.5f, bool affectAudio = true)
		{
			bool fadeCompleted = false;
			FadeIn(fadeTime, () => fadeCompleted = true, affectAudio);

			//hack for OnComplete being run in FadeOut, works around lack of yield_return null in TweenOut (called in FadeIn)
			if (fadeCompleted) yield return null;
			// WaitUntil checks the flag every frame until the completion callback sets it.
			yield return new WaitUntil(() => fadeCompleted);
		}

		/// <summary>
		/// Convenience method to wait for fading out to complete (_fadeAmount)
		/// </summary>
		public IEnumerator FadeOutCR(float fadeTime = 0.5f, bool affectAudio = true)
		{
			bool fadeCompleted = false;
			FadeOut(fadeTime, () => fadeCompleted = true, affectAudio);
            
			//hack for OnComplete being run in FadeOut, works around lack of yield_return null in TweenOut (called in FadeIn)
			if (fadeCompleted) yield return null;
			yield return new WaitUntil(() => fadeCompleted);
		}
		
		#region Script target handler
		/// <summary>
		/// Only "fadein" and "fadeout" are recognized, each with a fixed 0.5 s duration; any other
		/// command is ignored.
		/// </summary>
		public override void SetCommand(string command)
		{
			switch (command)
			{
				case "fadein":
					FadeIn(0.5f);
					break;
				case "fadeout":
					FadeOut(0.5f);
					break;
			}
		}
		#endregion
		
		public void Update()
		{
			if (camera == null)
			{
				camera = GetComponent<Camera>();
			}
		
			if (camera != null && camera.enabled)
			{
				// && binds before ||, so this instance takes over when its camera is tagged
				// MainCamera and it is not already active, or when no instance is active at all.
				if (active != this && camera.CompareTag("MainCamera") || active == null)
				{
					active = this;
				}
			}
			
			// Example: amount 0.5 and fadeAdd 0 give f = 0.5, so alpha is curve(0.5), or 0.5
			// without a curve, and the mixer gets Lerp(0, -30, 0.5) = -15 dB.
			var f = amount + fadeAdd;
			
			var c = color;
			c.a = curve != null ? curve.Evaluate(f) : f;
			fadeMaterial.color = c;
			// Hiding the renderer at zero alpha means nothing is drawn while the view is clear.
			fadeRenderer.enabled = c.a > 0;
			fadeRenderer.material = fadeMaterial;
			fadeMaterial.renderQueue = renderQueue;
			
			if (audioMixer != null && affectAudio)
			{
				float db = Mathf.Lerp(0, -30f, f);
				// Mathf.Lerp clamps f, so values above 1 still give -30 dB. Only an f within
				// 0.0001 of 1 drops straight to -80 dB.
				if (System.Math.Abs(f - 1f) < 0.0001f)
				{
					db = -80f;
				}
				audioMixer.SetFloat(audioParam, db);
			}
		}
 
		/// <summary>
		/// Added on top of amount in Update, so other code can deepen the fade without touching the
		/// tweens.
		/// </summary>
		[HideInInspector]
		public float fadeAdd;
	}
}
