/// <summary>
/// One skin of a monster: its family (the same look across an evolve line), picture and price.
/// </summary>
public class SkinData
{
	public int familyId { get; set; }
	public int monsterId { get; set; }
	public string image { get; set; }
	public float image_x_shift { get; set; }
	public float image_y_shift { get; set; }
	public float imageScale { get; set; }
	public int small_atlas_num { get; set; }
	public ResourceType priceResource { get; set; }
	public int recourceCount { get; set; }
	public int vipLock { get; set; }
	public int lockedGrade { get; set; }
	public SkillEffect.EffectType effectType { get; set; }
}
