namespace RidingCrop {
    // The crafting station a crop's recipe needs; CropItems.StationName maps it to the station's prefab.
    internal enum CropStation {
        Workbench,
        Forge,
        BlackForge
    }
}
