// ATFO modes; cast from i%4 and used as toggle index.
public enum ATFO_AphasiaMode { amImageImage = 0, amImageWord = 1, amWordImage = 2, amWordWord = 3, amMixed = 4 }

// Index of the ATFO startup scene's difficulty buttons.
public enum ATFO_TrainingDifficulty { Easy = 0, Medium = 1, Hard = 2, Crazy = 3, Resume = 4 }
