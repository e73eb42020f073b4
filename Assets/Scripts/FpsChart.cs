using System.Collections;
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// Draws a rolling FPS line chart in screen pixels with GL after this camera renders; the Camera is
/// required so OnPostRender is called.
/// </summary>
[RequireComponent(typeof(Camera))]
public class FpsChart:MonoBehaviour
{
	#region Enumerations

	#endregion

	#region Constants

	const float drawZ = 0;

	#endregion

	#region Variables

	/// <summary>
	/// Ring buffer of FPS samples, allocated once in Awake with bufferSize slots.
	/// </summary>
	float[] valuesBuffer; //авто
	/// <summary>
	/// Slot the next sample is written to; while drawing it is also the oldest sample.
	/// </summary>
	public int bufferOffset;
	float lastTime; //авто
	int numFrames; //авто

	public Vector2 screenPosition = new Vector2(10,10); //в пискселях от левого нижнего угла
	public Vector2 pixelSize = new Vector2(200,100); //размер в пикселях
	public Color axisColor = Color.white; //цвет обводки оси Y
	public float maxFpsLine = 65; //макс значение по оси Y

	public Color colorMore60Fps = Color.green; //цвет если фпс >= 60
	public Color colorLess60Fps = Color.yellow; //если >= 30 и <60
	public Color colorLess30Fps = Color.red; //если <30

	public bool drawBackground = true; //рисовать ли подложку
	public Color backGroundColor = new Color(0.2f,0.2f,0.2f,0.5f); //цвет подложки
	public float backgroundPadding = 5; //отступ подложки от элемента графика

	public float markHalfSize = 2.5f; //размер мазка по X, половина в одну сторону
	public int bufferSize = 50; //сколько значений хранить

	public float measureInterval = 0.2f; //через какое время записывать значение
	#endregion

	#region Properties
	
	#endregion

	#region Public methods
	
	#endregion

	#region Non native
	

	#endregion

	#region Native
	
	#endregion

	#region Non Public methods
	
	
	#endregion

	#region Unity API

	/// <summary>
	/// The first Update only records the start time, so the first sample does not span the time
	/// before the chart started.
	/// </summary>
	bool firstUpdate = true;
	void Awake()
	{
		valuesBuffer = new float[bufferSize];
		for (int i=0; i<bufferSize; i++)
			valuesBuffer[i] = 0;
		material = new Material(
			@"Shader ""FpsChart/VertexColored""
			{
				Category 
				{
					Tags { ""Queue""=""Transparent"" ""IgnoreProjector""=""True"" ""RenderType""=""Transparent"" }
					Blend SrcAlpha OneMinusSrcAlpha
					Cull Off Lighting Off ZWrite Off Fog { Mode Off }
					
					SubShader { 
						Pass { 
						    BindChannels {
								Bind ""vertex"", vertex 
								Bind ""color"", color
							}
						} 
					} 
				}
			}");
	}	

	void Update()
	{
		if (firstUpdate)
		{
			lastTime = Time.realtimeSinceStartup;
			firstUpdate = false;
			numFrames = 0;
			return;
		}

		float time = Time.realtimeSinceStartup;
		// Real time, so Time.timeScale does not affect the measured FPS.
		float timeDelta = time - lastTime;
		numFrames++;

		if (timeDelta >= measureInterval)
		{
			// Average FPS over the interval, e.g. 12 frames in 0.2 s gives 60.
			valuesBuffer[bufferOffset] = (float)numFrames / timeDelta;

			bufferOffset++;
			if (bufferOffset>= bufferSize)
			{
				bufferOffset = 0;
			}

			numFrames = 0;

			lastTime = time;
		}
	}

	//выбрать цвет в зависимости от значения FPS
	void SetColor(float val)
	{
		// Below 29 is red, below 59 is yellow, anything else is green.
		if (val<29) //меньше 30 - красный
		{	
			GL.Color(colorLess30Fps);
		}
		else
			if (val<59) //меньше 60, но больше 30 - желтый
			{	
				GL.Color(colorLess60Fps);
			}
			else
			{	//больше 60 - зеленый
				GL.Color(colorMore60Fps);
			}
	}

	//перевести значение FPS в экранную координату
	float transformVal(float val)
	{
		// Values above maxFpsLine are drawn at the top edge. Example: maxFpsLine 65 and height 100
		// put 30 FPS at 46.2 px.
		if (val>maxFpsLine) //ограничиваем значение возможным

		{
			val = maxFpsLine;
		}

		val *= pixelSize.y/maxFpsLine; //значение FPS трансформируем в координату на экране, зная максимально допустимое значение
									   //и максимально возможное экранное значение
		return val;
	}

	//есть проблема в том, что OnPostRender вызывается при рендере, но шейдеры материалов
	//становятся рабочими только после того как будут отрендерены все представленные в сцене объекты,
	//или если перерендерить сцену (Camera.Render). Видимо, отсюда неопределенный порядок отрисовки

	Material material;
	void OnPostRender()
	{
		// Without a material nothing can be drawn, so the component turns itself off and this
		// callback stops.
		if (material == null)
		{
			enabled = false;
			return;
		}

		material.SetPass(0);

		GL.PushMatrix();
		// Vertices are given in pixels from the bottom-left corner of the screen.
		GL.LoadPixelMatrix();

		if (drawBackground) //подложка? 
		{				    
			GL.Begin(GL.QUADS);
			GL.Color(backGroundColor);
			
			float x = screenPosition.x - backgroundPadding;
			float y = screenPosition.y - backgroundPadding;
			float x2 = screenPosition.x + pixelSize.x + backgroundPadding;
			float y2 = screenPosition.y + pixelSize.y + backgroundPadding;

			GL.Vertex3(x, y, drawZ); 
			GL.Vertex3(x2, y, drawZ);  
			GL.Vertex3(x2, y2, drawZ); 
			GL.Vertex3(x, y2, drawZ);
		
			GL.End();
		}

		GL.Begin(GL.LINES); //рисуем оси			
		GL.Color(axisColor);

		GL.Vertex3(screenPosition.x,screenPosition.y + pixelSize.y,drawZ); 
		GL.Vertex3(screenPosition.x,screenPosition.y,drawZ);

		GL.Vertex3(screenPosition.x,screenPosition.y,drawZ); 
		GL.Vertex3(screenPosition.x + pixelSize.x,screenPosition.y,drawZ);
		//ось

		GL.Color(colorMore60Fps);
		
		// Example: y 10, height 100, max 65 puts the 60 FPS tick at 102.3.
		float markY = screenPosition.y + pixelSize.y * 60/maxFpsLine; //отсечка 60 фпс

		GL.Vertex3(screenPosition.x - markHalfSize,markY,drawZ); 
		GL.Vertex3(screenPosition.x + markHalfSize,markY,drawZ);		
		
		GL.Color(colorLess60Fps);
		
		markY = screenPosition.y + pixelSize.y * 30/maxFpsLine; //отсечка 30 фпс

		GL.Vertex3(screenPosition.x - markHalfSize,markY,drawZ); 
		GL.Vertex3(screenPosition.x + markHalfSize,markY,drawZ);		

		float previousYValue = 0;
		// Drawing starts at the oldest sample, so the newest ends up on the right.
		float previousValue = valuesBuffer[bufferOffset];	//в этом буфере хранятся значения
		float previousTransformedValue = transformVal(previousValue);	//преобразуем значение ФПС в экранное значение		
		float previousXValue = 0;
		// Example: 200 px over 50 samples is 4 px per step.
		float shiftValue = pixelSize.x/bufferSize; 	//сдвиг вправо при каждом прогоне цикла

		SetColor(previousValue);
		int currentValuePos = bufferOffset+1; 
		int stopPos = bufferOffset;

		
		// Both branches draw bufferSize - 1 segments. Example: offset 3 of 50 walks 4..49 then
		// 0..2, and offset 49 walks 0..48.
		if (currentValuePos >= bufferSize)
		{
			currentValuePos = 0;
			stopPos = bufferSize - 1;
		}

		float previousX = screenPosition.x;
		float previousY = screenPosition.y + previousTransformedValue;

		//цикл по предыдущим значениям FPS
		while (currentValuePos != stopPos) //от текущего сохраняемого и до текущего считываемого
		{			
			previousValue = valuesBuffer[currentValuePos];

			previousYValue = transformVal(previousValue);
			previousXValue += shiftValue;

			GL.Vertex3(previousX,previousY,drawZ); 
			// The assignments inside the call make this end point the start of the next segment.
			GL.Vertex3(previousX = screenPosition.x + previousXValue,previousY = screenPosition.y + previousYValue,drawZ);

			// GL.Color applies to vertices sent after it, so each segment is coloured by the
			// sample it starts from.
			SetColor(previousValue);
			previousTransformedValue = previousYValue;
		
			currentValuePos++;
			if (currentValuePos >= bufferSize)
			{
				currentValuePos = 0;
			}
		}

		GL.End();

		GL.PopMatrix();
	}
	#endregion
}
