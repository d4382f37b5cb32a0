// SMEM (gmStandard, api name "SMEM") and CMEM (gmClassic, api name "CMEM"); also the row index into SMEMConst tables.
public enum SMEM_GameMode { gmStandard = 0, gmClassic = 1 }

// Toggle index in the SMEM startup scene; amNormal is the picture-only mode.
public enum SMEM_AphasiaMode { amImageImage = 0, amWordWord = 1, amWordImage = 2, amImageWord = 3, amMixed = 4, amNormal = amImageImage }
