/*
 * Lets the player paint with the pointer on a square texture drawn through a material. Start
 * builds the texture and the material unless Init has already run. Each press or drag stamps a
 * filled circle of brushColor at the pointer and then uploads the texture.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class RenderTexturePainter : MonoBehaviour, IPointerDownHandler, IDragHandler
{
	public bool isInited;
	public Material canvasMat;
	public int textureSize = 256;
	public int brushSize = 4;
	public Color brushColor = Color.black;
	private Texture2D _texture;

	void Start()
	{
		if (!isInited)
			Init();
	}

	public void Init()
	{
		_texture = new Texture2D(textureSize, textureSize);
		canvasMat = new Material(Shader.Find("Sprites/Default"));
		canvasMat.mainTexture = _texture;
		isInited = true;
	}

	public void OnPointerDown(PointerEventData eventData) { Paint(eventData.position); }

	public void OnDrag(PointerEventData eventData) { Paint(eventData.position); }

	// Maps the point from the collider's box (centred on the object) to texture pixels.
	private void Paint(Vector2 screenPosition)
	{
		Vector2 size = GetComponent<BoxCollider2D>().size;
		Vector3 scale = transform.lossyScale;
		Vector3 local = Camera.main.ScreenToWorldPoint(screenPosition) - transform.position;
		// The sum lies in 0..1 across the box when the object has a BoxCollider2D; for example,
		// with size 1, lossy scale 2, local.x 0.5 and width 256, the result is (0.5/2/1 + 0.5) *
		// 256 = 192.
		int x = (int)((local.x / scale.x / size.x + 0.5f) * _texture.width);
		int y = (int)((local.y / scale.y / size.y + 0.5f) * _texture.height);
		// Keeps the offsets with i² + j² ≤ brushSize², so brushSize 4 gives a disc 9 pixels
		// across.
		for (int i = -brushSize; i <= brushSize; i++)
			for (int j = -brushSize; j <= brushSize; j++)
				if (i * i + j * j <= brushSize * brushSize)
					_texture.SetPixel(x + i, y + j, brushColor);
		// Pushes all the SetPixel changes of this stamp to the texture in one call, so the
		// material shows them.
		_texture.Apply();
	}
}
