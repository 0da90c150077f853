/*
 * Plain recipe record that turns into a RecipeDataObscured by copying monster_id and
 * known_recipes.
 */
using CodeStage.AntiCheat.ObscuredTypes;

public class RecipeData
{
    public RecipeData() { }

    public int monster_id { get; set; }

    public int known_recipes { get; set; }

	public RecipeDataObscured ToRecipeDataObscured()
	{
		return new RecipeDataObscured()
		{
			monster_id = this.monster_id,
			known_recipes = this.known_recipes
		};
	}
	
	/// <summary>
	/// A null RecipeData converts to null instead of throwing, so null can be assigned straight to
	/// a RecipeDataObscured.
	/// </summary>
	public static implicit operator RecipeDataObscured(RecipeData value)
	{
		if (value == null) return null;
		return value.ToRecipeDataObscured();
	}
}
