/// <summary> The profile load answer's result when the profile comes as base64(gzip(xml)). </summary>
public class LoadResultWrapper_Xml : LoadResultWrapper
{
	public string data;
}
