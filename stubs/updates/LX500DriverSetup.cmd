@rem Stands in for the LX500 printer driver installer that the update server offers; it is started once the status monitor has closed.
@echo LX500 printer driver installed
