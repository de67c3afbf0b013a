namespace Solletra
{
	public enum jeState
	{
		Normal,//通常状態
		Dash,  //突撃状態
		Burst, //バースト状態
	}
}
