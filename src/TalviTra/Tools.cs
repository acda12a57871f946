namespace TalviTra {
    using UnityEngine;


    public static class Tools {
        ///<summary>
        ///Returns name of the group of inventory items. You can use it to save data for different levels of game.
        ///</summary>
        public static string GetGroupName() {
            // Each loaded scene gets its own group, so saved data is separated per level.
            return Application.loadedLevelName;
        }
    }
}
