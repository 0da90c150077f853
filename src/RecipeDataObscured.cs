/*
 * Holds a monster id and a known-recipes count in ObscuredInt properties from the anti-cheat
 * library and turns them into a plain RecipeData, either through ToRecipeData or through an
 * implicit conversion. Equality and hashing work on the stored values, not on references.
 */
using CodeStage.AntiCheat.ObscuredTypes;

public class RecipeDataObscured {
    public RecipeDataObscured() {
    }

    public RecipeDataObscured(int _monster_id, int _known_recipes) {
        monster_id = _monster_id;
        known_recipes = _known_recipes;
    }
    
    #region props
    public ObscuredInt monster_id { get; set; }

    public ObscuredInt known_recipes { get; set; }
    #endregion
    
    public RecipeData ToRecipeData() {
        return new RecipeData {
            monster_id = (int) monster_id,
            known_recipes = (int) known_recipes
        };
    }
    
    #region equality members

    public override bool Equals(object obj) {
        return this == obj as RecipeDataObscured;
    }
    
    public override int GetHashCode() {
        int hash = 13;
        hash = (hash * 7) + monster_id.GetHashCode();
        hash = (hash * 7) + known_recipes.GetHashCode();
        return hash;
    }

    #endregion

    /// <summary>
    /// A null source converts to null rather than throwing, so assigning a missing record to a
    /// RecipeData variable just yields null.
    /// </summary>
    public static implicit operator RecipeData(RecipeDataObscured value) {
        if (value == null) {
            return null;
        }
        return value.ToRecipeData();
    }

    /// <summary>
    /// Compares the int values read out of the ObscuredInt fields; the object casts keep the null
    /// checks from calling this operator again.
    /// </summary>
    public static bool operator == (RecipeDataObscured obj_1, RecipeDataObscured obj_2) {
        if (ReferenceEquals(obj_1, obj_2)) {
            return true;
        }
        if (((object)obj_1 == null) || ((object)obj_2 == null)) {
            return false;
        }
        bool equal = ((int)obj_1.monster_id == (int)obj_2.monster_id) && ((int)obj_1.known_recipes == (int)obj_2.known_recipes);
        return equal;
    }

    public static bool operator != (RecipeDataObscured obj_1, RecipeDataObscured obj_2) {
        return !(obj_1 == obj_2);
    }
}
