# Diagnostico: writes diagnostico.txt in the working folder, naming the programs folder that
# TELVAZO_PROGRAMAS gives and listing the names of the files in it.
$programas = $env:TELVAZO_PROGRAMAS
@("Programas: $programas") + @(Get-ChildItem -LiteralPath $programas -File -Name) | Set-Content -LiteralPath diagnostico.txt
