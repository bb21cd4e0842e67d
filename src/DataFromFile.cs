/*
 * Groups production controller, storehouse and merchant data with a game time starting at current
 * UTC time.
 */
using System;
using Newtonsoft.Json;

public class DataFromFile
{
    public ProductionControllerData productionController;
    public StorehouseData storehouse;
    public MerchantData merchant;
    public DateTime gameTime = DateTime.UtcNow;

    public DataFromFile() { }
}
